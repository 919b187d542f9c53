/*
 * Checks CyreRia.DoExtraValidation alone. It builds activated licences of each type with a chosen
 * UID and asserts which ones pass on the machine running the test.
 */
using System;
using QLicense;
using Xunit;

namespace ZalraLia.Tests
{
    /// <summary>
    /// CyreRia's own licence rule, after the signature check.
    /// </summary>
    public class LicenceTests
    {
        private static LicenseStatus Validar(LicenseTypes tipo, string uid, out string mensaje)
        {
            // Only Type and UID vary between cases; Activada is always true here.
            CyreRia.CyreRia lic = new CyreRia.CyreRia() { Type = tipo, UID = uid, Activada = true };
            return lic.DoExtraValidation(out mensaje);
        }

        [Fact]
        public void SingleLicenceHoldsOnlyOnItsMachineVolumeAnywhereOtherTypesNever()
        {
            string mensaje;
            // The UID this machine produces, so a Single licence bound to it must pass.
            string esta = LicenseHandler.GenerateUID("RalnotixMilestoneMonitor");
            Assert.Equal(LicenseStatus.VALID, Validar(LicenseTypes.Single, esta, out mensaje));

            // The rejection message must name both the licence's UID and this machine's UID.
            Assert.Equal(LicenseStatus.INVALID, Validar(LicenseTypes.Single, "0000-0000-0000", out mensaje));
            Assert.Contains("0000-0000-0000", mensaje);
            Assert.Contains(esta, mensaje);

            // Volume ignores the UID, so even a mismatched one passes, while Unknown fails even
            // with the right UID.
            Assert.Equal(LicenseStatus.VALID, Validar(LicenseTypes.Volume, "0000-0000-0000", out mensaje));
            Assert.Equal(LicenseStatus.INVALID, Validar(LicenseTypes.Unknown, esta, out mensaje));
        }
    }
}
