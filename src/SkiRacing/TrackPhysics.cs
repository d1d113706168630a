using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using UnityEngine;
using App.AssetBundles;
using Protocols;
using Jitter;
using b;

#pragma warning disable 168, 414

namespace SkiRacing
{
    public class TrackPhysics
    {
        private PhysicsWorld m_PhysicsWorld;
    
        private const string trackPhysicsAssetName = "PhysicTrack.bytes";

        public const string OBSTACLE_COLL_NAME = "obstacleColl";
        public const string TRACK_COLL_NAME = "trackColl";
        public const string TRACK_COLL_LOW_NAME = "trackColl_low";

        protected ContactInfo TrackPhysicMaterial = new ContactInfo(1, 0.85f);
        protected ContactInfo LowPhysicMaterial = new ContactInfo(0, 0.85f);

        public Dictionary<string, List<PhysicsObject>> Collections = new Dictionary<string,List<PhysicsObject>>();
		private string m_map;

        public TrackPhysics( PhysicsWorld world, string map)
        {
            m_PhysicsWorld = world;
			
			m_map = map;
        }

        public void ApplyCollections()
        {
            foreach (KeyValuePair<string, List<PhysicsObject>> bla in Collections)
            {
                foreach( PhysicsObject physic in bla.Value)
                {
                    m_PhysicsWorld.AddBody(physic);
                }
            }
        }

        public void Load()
        {
            bool bAssetLoaded = LoadTrackPhysic();

            if (!bAssetLoaded)
            {
                if (!Application.isEditor)
                {
                    AppLog.A("physic deserialization failed!");
                }

                CreateTrackPhysic();
            }
        }

        private void CreateFinalTrackPhysic(Dictionary<string, List<GridData>> rawGridData)
        {
            if (rawGridData != null && rawGridData.Count > 0)
            {
                foreach (KeyValuePair<string, List<GridData>> entry in rawGridData)
                {
                    List<PhysicsObject> physics = new List<PhysicsObject>();

                    foreach (GridData grid in entry.Value)
                    {
                        MeshBodyBuilder es = new MeshBodyBuilder { engineShape = grid };
                        PhysicsObject p = m_PhysicsWorld.CreateBody(es, true);

                        if (entry.Key == TRACK_COLL_NAME)
                        {
                            p.SetContactInfo(LowPhysicMaterial);
                        }
                        else if (entry.Key == OBSTACLE_COLL_NAME)
                        {
                            p.SetContactInfo(TrackPhysicMaterial);
                        }

                        physics.Add(p);
                    }

                    Collections.Add(entry.Key, physics);
                }
            }
            else
            {
                AppLog.A(LogCat.PHYSICS, "physic creation failed.");
            }
        }

        private GridData CreateSphericalGrid( MeshFilter mshfl )
        {
            MeshBodyBuilder mesh = m_PhysicsWorld.shapeFactory.CreateBodyMeshShape(mshfl.sharedMesh, mshfl.gameObject.transform) as MeshBodyBuilder;

            if (mesh != null)
            {
                mesh.GridBoxSize = 4.0f;
                mesh.Build();

                GridData rawSphericalGridData = mesh.engineShape as GridData;

                return rawSphericalGridData;
            }

            return null;
        }

        private void CreateTrackPhysic()
        {
            double timeStartLoading = AppLog.E();

            Dictionary<string, List<GridData>> rawGridData = new Dictionary<string, List<GridData>>();

            // handle track and obstacle collider if available

            GameObject trackPhysicsGameObject = GameObject.Find(TRACK_COLL_NAME);

            if (trackPhysicsGameObject == null)
            {
                AppLog.A("trackColl not found!");

                return;
            }

            MeshFilter meshFilter = trackPhysicsGameObject.GetComponent<MeshFilter>();

            AppLog.A(LogCat.PHYSICS, meshFilter.name);

            GridData rawGridTrack = CreateSphericalGrid(meshFilter);

            if (rawGridTrack == null)
            {
                AppLog.A("grid is emty!");

                return;
            }

            rawGridData.Add(TRACK_COLL_NAME, new List<GridData> { rawGridTrack });

            

            GameObject obstaclePhysicsGameObject = GameObject.Find(OBSTACLE_COLL_NAME);

            if (obstaclePhysicsGameObject == null)
            {
                AppLog.A("obstacleColl not found!");
            }
            else
            {
                meshFilter = obstaclePhysicsGameObject.GetComponent<MeshFilter>();

                AppLog.A(LogCat.PHYSICS, meshFilter.name);

                GridData rawGridObstacle = CreateSphericalGrid(meshFilter);

                if (rawGridObstacle == null)
                {
                    AppLog.A("grid is emty!");

                    return;
                }

                rawGridData.Add(OBSTACLE_COLL_NAME, new List<GridData> { rawGridObstacle });
            }
            double timePhysicsCreated = AppLog.E();

            if (Application.isEditor)
            {
                SaveTrackPhysic(rawGridData);
            }
            double timeSaved = AppLog.E();
			
			CreateFinalTrackPhysic(rawGridData);

            AppLog.a(LogCat.PHYSICS, "Create Times: ");

            AppLog.a(LogCat.PHYSICS, "Create = " + (timePhysicsCreated - timeStartLoading));

            if (Application.isEditor)
            {
                AppLog.a(LogCat.PHYSICS, "Save = " + (timeSaved - timePhysicsCreated));
            }
        }

        private bool LoadTrackPhysic()
        {
            double timeStartLoading = AppLog.E();
            bool bSuccess = false;

            TextAsset asset = AssetBundleManager.FindAsset("Physic/" + m_map + "/" + trackPhysicsAssetName) as TextAsset;

            double timePathLoaded = AppLog.E();

            if (asset != null)
            {
                Dictionary<string, List<GridData>> rawGridData = null;

                using (MemoryStream ms = new MemoryStream(asset.bytes))
                {
                    try
                    {
                        rawGridData = Serializer.Deserialize<Dictionary<string, List<GridData>>>(ms);
                    }
                    catch (Exception exc)
                    {
                        AppLog.A(exc.Message);
                    }
                    ms.Close();
                }

                if (rawGridData != null && rawGridData.Count > 0)
                {
                    double timeTrackDeserialized = AppLog.E();

                    bSuccess = true;

                    AppLog.A(LogCat.PHYSICS, "physic loading done: " + rawGridData.Count);

                    CreateFinalTrackPhysic(rawGridData);

                    double timePhysicsCreated = AppLog.E();

                    AppLog.a(LogCat.PHYSICS, "Load Times: ");

                    AppLog.a(LogCat.PHYSICS, "GetAsset = " + (timePathLoaded - timeStartLoading));

                    AppLog.a(LogCat.PHYSICS, "Deserialize = " + (timeTrackDeserialized - timePathLoaded));

                    AppLog.a(LogCat.PHYSICS, "CreateObject = " + (timePhysicsCreated - timeTrackDeserialized));
                }
                else
                {
                    AppLog.A(LogCat.PHYSICS, "physic loading failed.");
                }
            }
            else
            {
                AppLog.A(LogCat.PHYSICS, "physic asset not found.");
            }

            return bSuccess;
        }


        private void SaveTrackPhysic(Dictionary<string, List<GridData>> rawGridData)
        {
            AppLog.A(LogCat.PHYSICS, "serializing physic ...");

            if( !Directory.Exists( "Assets/Physic/" + m_map ))
            {
                Directory.CreateDirectory( "Assets/Physic/" + m_map );
            }

            using (FileStream fs = new FileStream("Assets/Physic/" + m_map + "/" + trackPhysicsAssetName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (rawGridData.Count > 0)
                {
                    try
                    {
                        Serializer.Serialize(fs, rawGridData);
                        AppLog.A(LogCat.PHYSICS, "serialized " + rawGridData.Count);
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
