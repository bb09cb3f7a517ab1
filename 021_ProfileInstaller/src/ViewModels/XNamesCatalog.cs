/*
 * Gathers constant name strings in one struct so callers share a single spelling of each. The
 * struct has no instance fields, and casing differs between entries, such as Group versus
 * catalogName.
 */
using System;

namespace ProfileInstaller.ViewModels
{
	internal struct XNamesCatalog
	{
		public const String  Extension = "Extension";
		public const String CatalogName = "catalogName";
		public const String Group = "Group";
		public const String File = "File";
		public const String CommonFiles = "CommonFiles";
		public const String Revision = "Revision";
		public const String Rev = "Rev";
		public const String Id = "id";

		public const String Desc = "desc";
		public const String Path = "path";
		public const String KeyFile = "keyFile";


		public const String NeverDelete = "neverDelete";

		public const string Tooltip = "tooltip";

	}
}
