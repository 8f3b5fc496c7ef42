/*
 * Checks that SysLog writes errors and warnings to separate dated log files under the test's base
 * directory.
 */
using System;
using System.IO;
using Xunit;

namespace UtilTools.Tests
{
    public class SysLogTests
    {
        static string ReadLog(string folder)
        {
            // log4net takes "logs\Error\" as part of the file name on Linux.
            var path = Path.Combine(AppContext.BaseDirectory, $"logs\\{folder}\\{DateTime.Now:yyyy-MM-dd}.log");
            return File.ReadAllText(path);
        }

        [Fact]
        public void ErrorAndWarnLandInTheirFiles()
        {
            // GUID suffixes make the messages unique, so earlier entries in the same dated file
            // cannot satisfy the checks. An error entry is expected to start with the calling
            // method's full name and a CRLF.
            var error = "error-" + Guid.NewGuid();
            var warn = "warn-" + Guid.NewGuid();
            SysLog.Error(error);
            SysLog.Warn(warn);

            var errors = ReadLog("Error");
            Assert.Contains($"UtilTools.Tests.SysLogTests.ErrorAndWarnLandInTheirFiles()\r\n{error}", errors);
            Assert.DoesNotContain(warn, errors);
            Assert.Contains(warn, ReadLog("Warns"));
        }
    }
}
