/*
 * Defines the license payload with activation flags and counts of panels, devices and active days,
 * each written to XML under its XmlElement name and listed in license info. The constructor sets
 * AppName, which DoExtraValidation uses to regenerate the UID for Single licenses. Volume licenses
 * pass with no UID check, and any other type fails.
 */
using System;
using System.ComponentModel;
using QLicense;
using System.Xml.Serialization;

namespace CyreRia
{
    public class CyreRia : LicenseEntity
    {

        #region Properties ----------------------------------------------------------------------------
        /// <summary>
        /// Activada and Temporal are marked ReadOnly; the three counts below stay editable.
        /// </summary>
        [DisplayName("Activada")]
        [Category("License Options")]
        [XmlElement("Activada")]
        [ShowInLicenseInfo(true, "Activada", ShowInLicenseInfoAttribute.FormatType.String)]
        [ReadOnly(true)]
        public bool Activada { get; set; }

        [DisplayName("Temporal")]
        [Category("License Options")]
        [XmlElement("Temporal")]
        [ShowInLicenseInfo(true, "Temporal", ShowInLicenseInfoAttribute.FormatType.String)]
        [ReadOnly(true)]
        public bool Temporal { get; set; }

        /// <summary>
        /// The XML element is NumPanels while the property is NumPaneles, so serialized files use
        /// NumPanels.
        /// </summary>
        [DisplayName("NumPanels")]
        [Category("License Options")]
        [XmlElement("NumPanels")]
        [ShowInLicenseInfo(true, "Paneles", ShowInLicenseInfoAttribute.FormatType.String)]
        public int NumPaneles { get; set; }

        [DisplayName("NumDevices")]
        [Category("License Options")]
        [XmlElement("NumDevices")]
        [ShowInLicenseInfo(true, "Elementos", ShowInLicenseInfoAttribute.FormatType.String)]

        public int NumDevices { get; set; }

        [DisplayName("DiasActiva")]
        [Category("License Options")]
        [XmlElement("DiasActiva")]
        [ShowInLicenseInfo(true, "DiasActiva", ShowInLicenseInfoAttribute.FormatType.String)]
        public int NumDiasActivo { get; set; }
        #endregion
        public CyreRia()
        {
            // DoExtraValidation regenerates the UID from this name, so changing it breaks every
            // existing Single license.
            this.AppName = "RalnotixMilestoneMonitor";
        }

        public override LicenseStatus DoExtraValidation(out string validationMsg)
        {
            validationMsg = string.Empty;
            // This UNDEFINED value never survives, since every switch branch assigns Result.
            LicenseStatus Result = LicenseStatus.UNDEFINED;
            switch (Type)
            {

                case LicenseTypes.Single:
                    // Valid only when the stored UID equals the UID that LicenseHandler generates
                    // now for AppName.
                    if (UID == LicenseHandler.GenerateUID(AppName))
                    {
                        Result = LicenseStatus.VALID;
                    }
                    else
                    {
                        // Both UIDs go into the message, so a mismatch can be compared by hand.
                        validationMsg = "The license is NOT for this copy! UID=" + UID + " != GenerateUID(" + AppName + ")=" + LicenseHandler.GenerateUID(AppName);
                        Result = LicenseStatus.INVALID;
                    }
                    break;
                case LicenseTypes.Volume:
                    Result = LicenseStatus.VALID;
                    break;
                // Any type other than Single or Volume is rejected with a generic message.
                default:
                    validationMsg = "Invalid license";
                    Result = LicenseStatus.INVALID;
                    break;
            }
            return Result;
        }
    }
}
