using UnityEngine;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using System;
using GameServer;
using App.AssetBundles;
using b;

namespace SkiRacing
{
    public class FlagLoader
    {
        const string flagAssetName = "PhysicFlags.bytes";
        
        public List<FlagGate> Flags;

        private TrackCurve m_spline;

        private string m_map;

        public FlagLoader(string map, TrackCurve spline)
        {
            m_map = map;

            m_spline = spline;
        }

        public bool Load()
        {
            bool bAssetLoaded = LoadFlags();

            if (!bAssetLoaded)
            {
                if (Application.isEditor)
                {
                    bAssetLoaded = CalculateFlags();

                    if (bAssetLoaded && Application.isEditor)
                    {
                        SaveFlags();
                    }
                }
                else
                {
                    AppLog.A("flag deserialization failed!");

                    return false;
                }
            }

            return bAssetLoaded;
        }

        private bool CalculateFlags()
        {
            GameObject flagContainer = GameObject.Find("Flags");

            if (flagContainer == null)
            {
                flagContainer = GameObject.Find("flags");
            }

            if (flagContainer == null)
            {
                AppLog.A("Flags not found.");

                return false;
            }

            Flags = new List<FlagGate>();

            List<Component> components = new List<Component>(flagContainer.GetComponentsInChildren(typeof(MeshFilter)));
            
            List<MeshFilter> flags = components.ConvertAll<MeshFilter>((Component comp) => comp as MeshFilter);

            flags.Sort((MeshFilter a, MeshFilter b) => a.name.CompareTo(b.name));

            List<float> splinePositions = new List<float>();

            Dictionary<float, PositionSample> splineDictionary = new Dictionary<float, PositionSample>();

            AppLog.a(LogCat.PHYSICS, "Flag count: " + flags.Count);

            foreach (MeshFilter mf in flags)
            {
                PositionSample pos = new PositionSample(mf.transform.localPosition);
                PositionSample translation = new PositionSample(mf.sharedMesh.bounds.center);
                translation = translation + pos;
				
				AppLog.a(LogCat.PHYSICS, mf.name + " get spline pos at " + translation);

                float splinePos = m_spline.LengthFromPosition(translation, false);

                splinePositions.Add(splinePos);

                splineDictionary[splinePos] = translation;
            }

            splinePositions.Sort();
            int flagIndex = 0;
            for (int flagID = 0; flagID + 1 < splinePositions.Count; flagID += 2)
            {
                float percStart = splinePositions[flagID];
                float percEnd = splinePositions[flagID + 1];

                PositionSample start = splineDictionary[percStart];
                PositionSample end = splineDictionary[percEnd];

                float splinePos = (percStart + percEnd) / 2;

                PositionSample p0 = m_spline.PositionAtFraction(splinePos);
                
                PositionSample tan;
                
                m_spline.TangentAt(out tan, splinePos);
                Line2d normal = new Line2d(tan.oH, -tan.oG);
                
                DistancePlane plane = new DistancePlane(normal, Line2d.B(normal, new Line2d(p0.oG, p0.oH)));

                float side = plane.Distance(new Line2d(start.oG, start.oH));

                FlagGate gate = side >= 0 ? new FlagGate(flagIndex, start, end) : new FlagGate(flagIndex, end, start);

                gate.SplinePosition = (percStart + percEnd) / 2;

                Flags.Add( gate );
                flagIndex++;
            }

            return true;
        }

        

        private bool LoadFlags()
        {
            double timeStartLoading = AppLog.E();

            bool bSuccess = false;

            TextAsset asset = AssetBundleManager.FindAsset("Physic/" + m_map + "/" + flagAssetName) as TextAsset;

            double timePathLoaded = AppLog.E();

            if (asset != null)
            {
                using (MemoryStream ms = new MemoryStream(asset.bytes))
                {
                    try
                    {
                        Flags = Serializer.Deserialize<List<FlagGate>>(ms);
                    }
                    catch (Exception exc)
                    {
                        AppLog.A(exc.Message);
                    }
                    ms.Close();
                }

                if (Flags != null && Flags.Count > 0)
                {
                    double timeFlagsDeserialized = AppLog.E();

                    bSuccess = true;

                    AppLog.A(LogCat.PHYSICS, "flag loading done: " + Flags.Count);

                    AppLog.a(LogCat.PHYSICS, "Load Times: ");

                    AppLog.a(LogCat.PHYSICS, "GetAsset = " + (timePathLoaded - timeStartLoading));

                    AppLog.a(LogCat.PHYSICS, "Deserialize = " + (timeFlagsDeserialized - timePathLoaded));
                }
                else
                {
                    AppLog.A(LogCat.PHYSICS, "flag loading failed.");
                }
            }
            else
            {
                AppLog.A(LogCat.PHYSICS, "flag asset not found.");
            }

            return bSuccess;
        }

        private void SaveFlags()
        {
            AppLog.A(LogCat.PHYSICS, "serializing flags ...");

            using (FileStream fs = new FileStream("Assets/Physic/" + m_map + "/" + flagAssetName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (Flags.Count > 0)
                {
                    try
                    {
                        Serializer.Serialize(fs, Flags);
                        AppLog.A(LogCat.PHYSICS, "serialized " + Flags.Count);
                    }
                    catch (Exception exc)
                    {
                        AppLog.A(exc.Message);
                    }
                }

                fs.Close();
            }
        }
    }
}
