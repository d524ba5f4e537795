/*
 * Checks that a licence check answers not licensed, both to its callback and through isLicensed.
 */
using System.IO;
using RalteNex.GooglePlay;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class LicenceCheckTests
    {
        [Fact]
        public void ALicenceCheckAnswersNotLicensed()
        {
            EngineHost.Reset();
            EngineHost.DataFolder = Directory.CreateTempSubdirectory("obvalin-licence-").FullName;
            Assert.False(GooglePlayLicensingManager.current.isLicensed);
            bool? licensed = null;
            GlobalSingletonBehaviour<GooglePlayLicensingManager>.current.CheckLicense(l => licensed = l);
            // The callback runs only after a frame.
            EngineHost.RunFrame();
            Assert.False(licensed);
            Assert.False(GooglePlayLicensingManager.current.isLicensed);
            // Resetting at the end keeps this manager's state out of later tests.
            EngineHost.Reset();
        }
    }
}
