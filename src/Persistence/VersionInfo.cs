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
			if(Application.isEditor)
			{
				b.AppLog.Error("VersionInfo.ReadVersion is not available in editor mode");
				return null;
			}

			var f = XmlTools.This.LoadXml<XmlBuildInfo>(VersionFilePath);
			if(f == null)
			{
				b.AppLog.Error("VersionInfo.ReadVersion failed");
				return null;
			}
			return f;
		}
		
		public static string SaveVersion(XmlBuildInfo f)
		{
			XmlTools.This.SaveXml(VersionFilePath, f);
			return VersionFilePath;
		}
	}
}
