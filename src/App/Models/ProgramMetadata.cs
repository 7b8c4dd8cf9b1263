/*
 * Holds a program's metadata and converts it to and from an XML string with XmlSerializer. Load
 * and FromXml parse such a string, and ToXmlString writes one. Equals compares two instances by
 * their serialized XML, so every serialized value, nested objects included, affects equality.
 */
using Core.Lib.BaseClass;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Dravevio.NextGenAP.App.Models
{
    [Serializable]
    public class ProgramMetadata
    {
		/// <summary>
		/// XmlSerializer also uses this constructor, so new instances start with non-null nested
		/// objects.
		/// </summary>
		public ProgramMetadata()
		{
			DriveProperties = new DriveProperties();
			PGZVersionInformation = new PGZVersionInformation();
		}

		public string Version { get; set; }
        public string APEngineVersion { get; set; }
		public string APLibraryVersion { get; set; }
		public bool IsDemoMode { get; set; }

		public DriveProperties DriveProperties { get; set; }
		public PGZVersionInformation PGZVersionInformation { get; set; }
		public string SerialNumber { get; set; }
		public string FirmwareVersion { get; set; }
		public string BlockLibVersion { get; set; }
		public string FileVersion { get; set; }
		public string DriveName { get; set; }

		public static ProgramMetadata Load(string xmlString)
		{
			return FromXml(xmlString);
		}

		public string ToXmlString()
		{
			var stringwriter = string.Empty;
			using (var stream = new MemoryStream())
			{
				// Writes to memory, rewinds the stream, then reads the text back.
				new XmlSerializer(typeof(ProgramMetadata)).Serialize(stream, this);
				stream.Seek(0, SeekOrigin.Begin);
				using (var reader = new StreamReader(stream))
				{
					stringwriter = reader.ReadToEnd();
				}
			}
			return stringwriter;
		}

		public static ProgramMetadata FromXml(string xmlString)
		{
			var ser = new XmlSerializer(typeof(ProgramMetadata));
			// Malformed XML makes Deserialize throw an InvalidOperationException.
			using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlString)))
			{
				return ser.Deserialize(stream) as ProgramMetadata;
			}
		}

		public override bool Equals(object obj)
		{
			if (obj is ProgramMetadata)
			{
				var objAsMetadata = (ProgramMetadata)obj;
				return ToXmlString() == objAsMetadata.ToXmlString();
			}

			// Here obj is not a ProgramMetadata (or is null), so reference equality gives false.
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Hashes only Version. Instances with equal XML share the same Version, so they get
			// equal hashes.
			return (Version ?? string.Empty).GetHashCode();
		}
	}

	/// <summary>
	/// Dates that tell whether a saved program is newer than the application that opens it.
	/// </summary>
	[Serializable]
	public class PGZVersionInformation
	{
		public string VersionDeprecationDate { get; set; }
		public DateTime AssemblyBuildDate { get; set; }
	}
}
