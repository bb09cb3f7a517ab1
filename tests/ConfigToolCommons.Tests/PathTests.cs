/*
 * Checks that CYMEMEX_Path.HasWritePermissionFileOnDirectory, given a name without a folder, tests
 * the current directory and returns 0 there.
 */
using System;
using System.IO;
using Cymemex.Common.ResourceLibrary;
using Xunit;

namespace ConfigToolCommons.Tests
{
    /// <summary>
    /// The write check that TCFFunctions.CanCreateFile runs on a TCF destination (and the command line on "-r &lt;file&gt;").
    /// </summary>
    public class PathTests
    {
        [Fact]
        public void HasWritePermissionFileOnDirectory_TakesABareFileNameAsAFileInTheCurrentFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string before = Environment.CurrentDirectory;
            try
            {
                // Switching the current directory makes the bare name resolve inside the new
                // folder.
                Environment.CurrentDirectory = folder;

                Assert.Equal(0, CYMEMEX_Path.HasWritePermissionFileOnDirectory("result.txt"));
                // The check must not leave a directory named after the file.
                Assert.False(Directory.Exists(Path.Combine(folder, "result.txt")));
            }
            finally
            {
                // Restored before the delete so the process is not left in a removed folder.
                Environment.CurrentDirectory = before;
                Directory.Delete(folder, true);
            }
        }
    }
}
