/*
 * Builds the list of FlagGate objects for one map. It first deserializes a precomputed protobuf
 * asset. Only inside the Unity editor does it fall back to deriving gates from flag meshes in the
 * open scene, and it then writes the result back as that asset. Derived gates come from sorting
 * the flags by their distance along the TrackCurve and pairing neighbours, so each two consecutive
 * flags along the course form one gate.
 */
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

        /// <summary>
        /// Returns true when gates are available. Outside the editor, a missing or unreadable asset
        /// logs an error and returns false. Inside the editor, a successfully calculated set is
        /// also saved for later builds.
        /// </summary>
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
                    AppLog.Error("flag deserialization failed!");

                    return false;
                }
            }

            return bAssetLoaded;
        }

        private bool CalculateFlags()
        {
            // Accepts either capitalisation of the container name. Without it no gates are built
            // and Load reports failure.
            GameObject flagContainer = GameObject.Find("Flags");

            if (flagContainer == null)
            {
                flagContainer = GameObject.Find("flags");
            }

            if (flagContainer == null)
            {
                AppLog.Error("Flags not found.");

                return false;
            }

            Flags = new List<FlagGate>();

            List<Component> components = new List<Component>(flagContainer.GetComponentsInChildren(typeof(MeshFilter)));
            
            List<MeshFilter> flags = components.ConvertAll<MeshFilter>((Component comp) => comp as MeshFilter);

            // This name order only affects the log order, and which position wins in
            // splineDictionary for flags at the same spline distance; the pairing order comes from
            // the later sort.
            flags.Sort((MeshFilter a, MeshFilter b) => a.name.CompareTo(b.name));

            List<float> splinePositions = new List<float>();

            Dictionary<float, PositionSample> splineDictionary = new Dictionary<float, PositionSample>();

            AppLog.Log(LogCat.PHYSICS, "Flag count: " + flags.Count);

            foreach (MeshFilter mf in flags)
            {
                // The point measured is the local position plus the mesh bounds centre, so the
                // mesh centre is used rather than its pivot.
                PositionSample pos = new PositionSample(mf.transform.localPosition);
                PositionSample translation = new PositionSample(mf.sharedMesh.bounds.center);
                translation = translation + pos;
				
				AppLog.Log(LogCat.PHYSICS, mf.name + " get spline pos at " + translation);

                float splinePos = m_spline.LengthFromPosition(translation, false);

                splinePositions.Add(splinePos);

                // Keyed by distance, so two flags at exactly the same distance overwrite each
                // other and both keys then return one position.
                splineDictionary[splinePos] = translation;
            }

            splinePositions.Sort();
            int flagIndex = 0;
            // Pairs the sorted distances two at a time; with an odd count the last flag gets no
            // gate. Example: distances 10, 12, 50, 53, 80 give gates at 11 and 51.5, and 80 is
            // dropped.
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
                Line2d normal = new Line2d(tan.Z, -tan.X);
                
                // The plane runs through the spline point at the pair's midpoint, with the tangent
                // turned 90 degrees in X/Z as its normal, and tells which flag lies on which side
                // of the track line.
                DistancePlane plane = new DistancePlane(normal, Line2d.Dot(normal, new Line2d(p0.X, p0.Z)));

                float side = plane.Distance(new Line2d(start.X, start.Z));

                // Orients every gate the same way relative to the track direction, so
                // FlagGate.Intersect reports Behind and Ahead on matching sides for all gates.
                FlagGate gate = side >= 0 ? new FlagGate(flagIndex, start, end) : new FlagGate(flagIndex, end, start);

                gate.SplinePosition = (percStart + percEnd) / 2;

                Flags.Add( gate );
                flagIndex++;
            }

            return true;
        }

        

        private bool LoadFlags()
        {
            double timeStartLoading = AppLog.GetTime();

            bool bSuccess = false;

            // Reads the same relative path that SaveFlags writes under Assets, but through the
            // asset bundle manager.
            TextAsset asset = AssetBundleManager.FindAsset("Physic/" + m_map + "/" + flagAssetName) as TextAsset;

            double timePathLoaded = AppLog.GetTime();

            if (asset != null)
            {
                using (MemoryStream ms = new MemoryStream(asset.bytes))
                {
                    try
                    {
                        // An exception here is only logged. The count check below then decides, so
                        // a thrown exception and an empty list both end as failure.
                        Flags = Serializer.Deserialize<List<FlagGate>>(ms);
                    }
                    catch (Exception exc)
                    {
                        AppLog.Error(exc.Message);
                    }
                    ms.Close();
                }

                if (Flags != null && Flags.Count > 0)
                {
                    double timeFlagsDeserialized = AppLog.GetTime();

                    bSuccess = true;

                    AppLog.Error(LogCat.PHYSICS, "flag loading done: " + Flags.Count);

                    AppLog.Log(LogCat.PHYSICS, "Load Times: ");

                    AppLog.Log(LogCat.PHYSICS, "GetAsset = " + (timePathLoaded - timeStartLoading));

                    AppLog.Log(LogCat.PHYSICS, "Deserialize = " + (timeFlagsDeserialized - timePathLoaded));
                }
                else
                {
                    AppLog.Error(LogCat.PHYSICS, "flag loading failed.");
                }
            }
            else
            {
                AppLog.Error(LogCat.PHYSICS, "flag asset not found.");
            }

            return bSuccess;
        }

        private void SaveFlags()
        {
            AppLog.Error(LogCat.PHYSICS, "serializing flags ...");

            // FileMode.Create replaces any existing asset. With no flags the file is left empty,
            // which LoadFlags then treats as failure. The Physic/map folder must already exist,
            // because this method does not create it.
            using (FileStream fs = new FileStream("Assets/Physic/" + m_map + "/" + flagAssetName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (Flags.Count > 0)
                {
                    try
                    {
                        Serializer.Serialize(fs, Flags);
                        AppLog.Error(LogCat.PHYSICS, "serialized " + Flags.Count);
                    }
                    catch (Exception exc)
                    {
                        AppLog.Error(exc.Message);
                    }
                }

                fs.Close();
            }
        }
    }
}
