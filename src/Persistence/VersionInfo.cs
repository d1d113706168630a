using Persistence;
using System.Xml.Serialization;
using UnityEngine;

namespace Persistence
{
	/// <summary>
	/// VersionInfo written by the builder and can read by the client.
	/// </summary>
	public class VersionInfo
	{
		const string  VersionFilePath = "Assets/Resources/__VERSION__.txt";


		/// <summary>
		/// Read the VersionInfo file.
		/// Returns null if not available.
		/// </summary>
		/// <returns>
		/// The version.
		/// </returns>
		public static XmlBuildInfo LoadVersion()
		{
			// In the editor this logs an error and returns null instead of reading the file.
			if(Application.isEditor)
			{
				b.AppLog.Error("VersionInfo.ReadVersion is not available in editor mode");
				return null;
			}

			var info = XmlTools.This.LoadXml<XmlBuildInfo>(VersionFilePath);
			if(info == null)
			{
				b.AppLog.Error("VersionInfo.ReadVersion failed");
				return null;
			}
			return info;
		}
		
		public static string SaveVersion(XmlBuildInfo info)
		{
			// SaveXml logs failures instead of throwing, so the returned path does not prove that
			// the file was written.
			XmlTools.This.SaveXml(VersionFilePath, info);
			return VersionFilePath;
		}
	}
}
