using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.XMLLibrary;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// CRC-16 checksums of the configuration. OperacionCRC is CRC-16/ARC (polynomial 0x8005,
    /// reflected, initial value 0): no bytes give 0, and the ref overloads go on from the CRC
    /// passed in, so folding "ab" equals folding "a" then "b". Texts are folded as UTF-8.
    /// Each IED keeps the checksum of its configuration in the attribute Header.Info.0.Checksum;
    /// a configuration is modified when that stored value differs from the one computed now.
    /// </summary>
    public static class Checksum
    {
        private const string ChecksumPath = "%$.Header.Info.0.Checksum%";
        private const string ChecksumsGroupPath = "#./Header/Info/Group[@id='0']/Group[@id='Checksums']/ComplexAttrib[@name='chkCmpAtt']#";
        private const string ChecksumsOldPath = "#./Header/Info/Group[@id='0']/ComplexAttrib[@name='chkCmpAtt']#";
        private const string CIDChecksumsPath = "#./Header/Info/Group[@id='0']/ComplexAttrib[@name='chkCIDAtt']#";

        private static readonly ushort[] TableARC = BuildTable(0xA001, true);
        private static readonly ushort[] TableCCITT = BuildTable(0x1021, false);

        #region OperacionCRC

        public static UInt16 OperacionCRC(string value)
        {
            UInt16 crc = 0;
            OperacionCRC(value, ref crc);
            return crc;
        }

        public static UInt16 OperacionCRC(IEnumerable<byte> bytes)
        {
            UInt16 crc = 0;
            if (bytes != null)
            {
                foreach (byte b in bytes)
                {
                    crc = (UInt16)((crc >> 8) ^ TableARC[(crc ^ b) & 0xFF]);
                }
            }
            return crc;
        }

        /// <summary>
        /// Folds the text into the running CRC. A null text adds nothing.
        /// </summary>
        public static void OperacionCRC(string value, ref UInt16 CRC)
        {
            if (value == null)
                return;
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                CRC = (UInt16)((CRC >> 8) ^ TableARC[(CRC ^ b) & 0xFF]);
            }
        }

        /// <summary>
        /// Folds any other value by its invariant text, so 1.5 counts as "1.5" on every machine.
        /// </summary>
        public static void OperacionCRC(object value, ref UInt16 CRC)
        {
            if (value == null)
                return;
            IFormattable formattable = value as IFormattable;
            OperacionCRC(formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString(), ref CRC);
        }

        #endregion

        /// <summary>
        /// CRC of the CMP block of a configuration file for the device: CRC-16/CCITT-FALSE
        /// (polynomial 0x1021, initial value 0xFFFF, not reflected).
        /// </summary>
        public static UInt16 CRC_Zplus(byte[] data)
        {
            UInt16 crc = 0xFFFF;
            if (data != null)
            {
                foreach (byte b in data)
                {
                    crc = (UInt16)((crc << 8) ^ TableCCITT[((crc >> 8) ^ b) & 0xFF]);
                }
            }
            return crc;
        }

        #region Checksum attributes

        /// <summary>
        /// The attribute that holds the checksum of the IED's configuration, or null.
        /// </summary>
        public static Attrib ChecksumAttrib(IED ied)
        {
            return DataOperators.GetReferencedElement(ChecksumPath, ied, false, false) as Attrib;
        }

        /// <summary>
        /// The "ResumeCmp" attribute that sums the CMP checksums, in the Checksums group or, in
        /// older layouts, directly in Info group 0. Null when the IED has none.
        /// </summary>
        public static Attrib ChecksumResumeCMPAttrib(IED ied)
        {
            IICFElement chkCmpAtt = ZpathOperators.ZPathEvaluateGetFirst(ChecksumsGroupPath, ied)
                                    ?? ZpathOperators.ZPathEvaluateGetFirst(ChecksumsOldPath, ied);
            return chkCmpAtt?.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name != null && at.Name.Trim() == "ResumeCmp");
        }

        /// <summary>
        /// Removes the checksums of the CID (chkCIDAtt) from the IED, so they are not part of a
        /// configuration opened from a CID.
        /// </summary>
        public static void RemoveCIDChecksums(IED ied)
        {
            DataUnit chkCIDAtt = ZpathOperators.ZPathEvaluateGetFirst(CIDChecksumsPath, ied) as DataUnit;
            if (chkCIDAtt != null)
            {
                DataOperators.RemoveDataUnit(chkCIDAtt, true, true);
            }
        }

        /// <summary>
        /// Keeps in the header the checksum of the device preferences and their version.
        /// </summary>
        public static void SetIEDWithDPFChecksum(IED ied)
        {
            if (ied?.Header == null)
                return;
            UInt16 crc = 0;
            OperacionCRC(ied.Header.VersionConfDPF, ref crc);
            if (ied.DevicePreferences != null)
            {
                UpdateCRCWithAttribs(ied.DevicePreferences, ref crc);
            }
            ied.Header.ChecksumConfDPF = crc;
        }

        #endregion

        #region Configuration checksums

        /// <summary>
        /// Folds the attribute values of the IED (the checksum attributes and the HMI aside), its
        /// HMI screens, its programmable logic and its IEC 61850 mapping.
        /// </summary>
        public static UInt16 CalculateIEDChecksum(IED ied)
        {
            UInt16 crc = 0;
            UpdateCRCWithAttribs(ied, ref crc);
            Misc.UpdateCRCWitchHMI(ied, ref crc);
            ProgrammableLogicChecksum.UpdateCRC(ied.ProgrammableLogic, ref crc);
            IEC61850MappingChecksum.UpdateCRC(ied.IEC61850Config, ref crc);
            return crc;
        }

        /// <summary>
        /// True when some IED's stored checksum differs from its configuration now. An IED without
        /// a checksum attribute counts as unmodified.
        /// </summary>
        public static bool IsConfigurationModified(ICFModel icf)
        {
            if (icf?.IEDs == null)
                return false;
            foreach (IED ied in icf.IEDs)
            {
                Attrib stored = ChecksumAttrib(ied);
                if (stored != null && stored._value != CalculateIEDChecksum(ied).ToString(CultureInfo.InvariantCulture))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Stores in every IED the checksum of its configuration now.
        /// </summary>
        public static void SetupAllCheksums(ICFModel icf)
        {
            if (icf?.IEDs == null)
                return;
            foreach (IED ied in icf.IEDs)
            {
                Attrib stored = ChecksumAttrib(ied);
                if (stored != null)
                    stored._value = CalculateIEDChecksum(ied).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// For the open configuration: sets GlobalVariables.ChkFinalSCL to the sum of the CRCs of
        /// the IEDs' SCL (the same sum ChkOriginSCL holds since the configuration was opened or
        /// exported), and tells whether it has changes to save.
        /// </summary>
        public static bool IsActiveConfigurationModified()
        {
            ICFModel icf = DataSource.ICF;
            if (icf == null)
                return false;

            UInt16 finalSCL = 0;
            foreach (IED ied in icf.IEDs.Where(ied => ied.RelatedSCL != null))
            {
                finalSCL += OperacionCRC(Xml_CYMEMEX_Extensions.SerializeObjectToString(ied.RelatedSCL));
            }
            GlobalVariables.ChkFinalSCL = finalSCL;

            return icf.savingToFileIsPending || IsConfigurationModified(icf);
        }

        /// <summary>
        /// Folds, for every HMI object of the SVG, the name and value of its attributes of
        /// valKind "Set". References to the IED's own name are folded as "$", so renaming the IED
        /// does not change the checksum.
        /// </summary>
        public static void GetCRCBuscaAttribValkindSet(SVG svg, string IEDName, ref UInt16 CRC)
        {
            foreach (Attrib at in svg.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.ValKind == "Set"))
            {
                string value = at._value;
                if (!string.IsNullOrEmpty(IEDName) && value != null)
                {
                    value = value.Replace("%" + IEDName + ".", "%$.");
                }
                OperacionCRC(at.Name, ref CRC);
                OperacionCRC(value, ref CRC);
            }
        }

        /// <summary>
        /// Folds the id and value of every Attrib below unit, in tree order. The checksums
        /// themselves and the HMI (folded on its own) are skipped with everything below them.
        /// </summary>
        private static void UpdateCRCWithAttribs(DataUnit unit, ref UInt16 CRC)
        {
            if (unit.getAllChildren == null)
                return;
            foreach (DataUnit child in unit.getAllChildren)
            {
                if (child == null || child is HMI || IsChecksumNode(child))
                    continue;
                Attrib at = child as Attrib;
                if (at != null)
                {
                    OperacionCRC(at.Id ?? at.Name, ref CRC);
                    OperacionCRC(at._value, ref CRC);
                }
                UpdateCRCWithAttribs(child, ref CRC);
            }
        }

        private static bool IsChecksumNode(DataUnit unit)
        {
            string stereotype = unit.Stereotype ?? string.Empty;
            return stereotype.StartsWith("tchk") || stereotype.StartsWith("tCAChk")
                   || unit.Id == "Checksum" || unit.Id == "Checksums";
        }

        #endregion

        private static ushort[] BuildTable(int polynomial, bool reflected)
        {
            var table = new ushort[256];
            for (int i = 0; i < 256; i++)
            {
                int value = reflected ? i : i << 8;
                for (int bit = 0; bit < 8; bit++)
                {
                    if (reflected)
                        value = (value & 1) != 0 ? (value >> 1) ^ polynomial : value >> 1;
                    else
                        value = (value & 0x8000) != 0 ? (value << 1) ^ polynomial : value << 1;
                }
                table[i] = (ushort)(value & 0xFFFF);
            }
            return table;
        }
    }
}
