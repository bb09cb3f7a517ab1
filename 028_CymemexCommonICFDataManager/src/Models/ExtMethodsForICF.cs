/*
 * Recomputes all checksums when the configuration changed, marking the model for a later save.
 */
namespace Cymemex.Common.ICFDataManager.Models
{
	public static class ExtMethodsForICF
	{
		public static void UpdateChecksumWithoutSaving(this ICFModel icf)
		{
			if (Checksum.IsConfigurationModified(icf))
			{
				Checksum.SetupAllCheksums(icf);
				icf.savingToFileIsPending = true;
			}
		}
	}
}
