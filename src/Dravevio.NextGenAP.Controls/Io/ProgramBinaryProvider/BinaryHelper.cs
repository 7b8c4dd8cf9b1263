namespace Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider
{
    #region

    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    ///     Version and checksum helpers of the program binary. A version holds the major in byte 0 and the minor in byte 1.
    /// </summary>
    public static class BinaryHelper
    {
        /// <summary>
        ///     Gets the major version (byte 0).
        /// </summary>
        public static byte GetMajorVersion(this uint version)
        {
            return (byte)version;
        }

        /// <summary>
        ///     Gets the minor version (byte 1).
        /// </summary>
        public static byte GetMinor(uint version)
        {
            return (byte)(version >> 8);
        }

        /// <summary>
        ///     Checks whether a version's major and minor are among the supported versions.
        /// </summary>
        public static bool IsVersionSupported(IEnumerable<uint> supportedVersions, uint version)
        {
            return supportedVersions.Any(v => (ushort)v == (ushort)version);
        }

        /// <summary>
        ///     The checksum of major version 1: the byte sum of the payload.
        /// </summary>
        internal static uint Sum(byte[] payload)
        {
            uint sum = 0;
            foreach (var b in payload)
            {
                sum += b;
            }

            return sum;
        }

        /// <summary>
        ///     The checksum of major versions above 1: CRC-32 of the version (little-endian) and the payload.
        /// </summary>
        internal static uint Crc32(uint version, byte[] payload)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in System.BitConverter.GetBytes(version).Concat(payload))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
                }
            }

            return ~crc;
        }

        /// <summary>
        ///     The checksum rule by major version.
        /// </summary>
        internal static uint Checksum(uint version, byte[] payload)
        {
            return version.GetMajorVersion() > 1 ? Crc32(version, payload) : Sum(payload);
        }

        /// <summary>
        ///     Writes an object as XML.
        /// </summary>
        internal static byte[] ToXml<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        ///     Reads an object from XML.
        /// </summary>
        internal static T FromXml<T>(Stream stream)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
