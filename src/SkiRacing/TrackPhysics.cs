/*
 * Supplies the collision bodies for one map's track and obstacles. Load first tries a precomputed
 * protobuf asset holding raw GridData lists keyed by collection name. If that fails, it builds the
 * grids from the scene's trackColl and obstacleColl meshes and, in the editor, writes them to that
 * asset. Either way CreateFinalTrackPhysic turns the grids into bodies grouped in Collections, and
 * ApplyCollections must be called afterwards to add those bodies to the PhysicsWorld.
 */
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

        /// <summary>
        /// Contact settings are applied by collection name: trackColl bodies get TrackMaterial and
        /// obstacleColl bodies get ObstacleMaterial. Bodies under any other key, such as
        /// trackColl_low, keep whatever CreateBody gives them.
        /// </summary>
        protected ContactInfo ObstacleMaterial = new ContactInfo(1, 0.85f);
        protected ContactInfo TrackMaterial = new ContactInfo(0, 0.85f);

        /// <summary>
        /// Keys are collection names taken from the asset or from the scene.
        /// </summary>
        public Dictionary<string, List<PhysicsObject>> Collections = new Dictionary<string,List<PhysicsObject>>();
		private string m_map;

        public TrackPhysics( PhysicsWorld world, string map)
        {
            m_PhysicsWorld = world;
			
			m_map = map;
        }

        /// <summary>
        /// Only adds bodies already built by Load; before Load it adds nothing.
        /// </summary>
        public void ApplyCollections()
        {
            foreach (KeyValuePair<string, List<PhysicsObject>> collection in Collections)
            {
                foreach( PhysicsObject physic in collection.Value)
                {
                    m_PhysicsWorld.AddBody(physic);
                }
            }
        }

        /// <summary>
        /// Unlike flag loading, the scene fallback also runs outside the editor. There it is
        /// preceded by an error log, and the rebuilt grids are not saved.
        /// </summary>
        public void Load()
        {
            bool bAssetLoaded = LoadTrackPhysic();

            if (!bAssetLoaded)
            {
                if (!Application.isEditor)
                {
                    AppLog.Error("physic deserialization failed!");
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
                        MeshBodyBuilder builder = new MeshBodyBuilder { engineShape = grid };
                        PhysicsObject body = m_PhysicsWorld.CreateBody(builder, true);

                        if (entry.Key == TRACK_COLL_NAME)
                        {
                            body.SetContactInfo(TrackMaterial);
                        }
                        else if (entry.Key == OBSTACLE_COLL_NAME)
                        {
                            body.SetContactInfo(ObstacleMaterial);
                        }

                        physics.Add(body);
                    }

                    // Dictionary.Add throws on a key already present, so a second run on the same
                    // instance fails at the first repeated collection name.
                    Collections.Add(entry.Key, physics);
                }
            }
            else
            {
                AppLog.Error(LogCat.PHYSICS, "physic creation failed.");
            }
        }

        private GridData CreateSphericalGrid( MeshFilter mshfl )
        {
            // The cast yields null when the factory returns another builder type, and the method
            // then returns null. GridBoxSize must be set before Build for it to take effect.
            MeshBodyBuilder mesh = m_PhysicsWorld.shapeFactory.CreateBodyMeshShape(mshfl.sharedMesh, mshfl.gameObject.transform) as MeshBodyBuilder;

            if (mesh != null)
            {
                mesh.GridBoxSize = 4.0f;
                mesh.Build();

                return mesh.engineShape as GridData;
            }

            return null;
        }

        private void CreateTrackPhysic()
        {
            double timeStartLoading = AppLog.GetTime();

            Dictionary<string, List<GridData>> rawGridData = new Dictionary<string, List<GridData>>();

            // handle track and obstacle collider if available

            GameObject trackPhysicsGameObject = GameObject.Find(TRACK_COLL_NAME);

            // Without the track mesh nothing is built and Collections stays empty.
            if (trackPhysicsGameObject == null)
            {
                AppLog.Error("trackColl not found!");

                return;
            }

            MeshFilter meshFilter = trackPhysicsGameObject.GetComponent<MeshFilter>();

            AppLog.Error(LogCat.PHYSICS, meshFilter.name);

            GridData rawGridTrack = CreateSphericalGrid(meshFilter);

            if (rawGridTrack == null)
            {
                AppLog.Error("grid is emty!");

                return;
            }

            rawGridData.Add(TRACK_COLL_NAME, new List<GridData> { rawGridTrack });

            

            GameObject obstaclePhysicsGameObject = GameObject.Find(OBSTACLE_COLL_NAME);

            // A missing obstacle object is tolerated and only the track collection is built. An
            // obstacle mesh that yields no grid, however, aborts everything, including the track
            // grid already made.
            if (obstaclePhysicsGameObject == null)
            {
                AppLog.Error("obstacleColl not found!");
            }
            else
            {
                meshFilter = obstaclePhysicsGameObject.GetComponent<MeshFilter>();

                AppLog.Error(LogCat.PHYSICS, meshFilter.name);

                GridData rawGridObstacle = CreateSphericalGrid(meshFilter);

                if (rawGridObstacle == null)
                {
                    AppLog.Error("grid is emty!");

                    return;
                }

                rawGridData.Add(OBSTACLE_COLL_NAME, new List<GridData> { rawGridObstacle });
            }
            double timePhysicsCreated = AppLog.GetTime();

            // Raw grids are saved before bodies are created, so the asset holds the same
            // dictionary that LoadTrackPhysic later passes to CreateFinalTrackPhysic.
            if (Application.isEditor)
            {
                SaveTrackPhysic(rawGridData);
            }
            double timeSaved = AppLog.GetTime();
			
			CreateFinalTrackPhysic(rawGridData);

            AppLog.Log(LogCat.PHYSICS, "Create Times: ");

            AppLog.Log(LogCat.PHYSICS, "Create = " + (timePhysicsCreated - timeStartLoading));

            if (Application.isEditor)
            {
                AppLog.Log(LogCat.PHYSICS, "Save = " + (timeSaved - timePhysicsCreated));
            }
        }

        private bool LoadTrackPhysic()
        {
            double timeStartLoading = AppLog.GetTime();
            bool bSuccess = false;

            TextAsset asset = AssetBundleManager.FindAsset("Physic/" + m_map + "/" + trackPhysicsAssetName) as TextAsset;

            double timePathLoaded = AppLog.GetTime();

            if (asset != null)
            {
                Dictionary<string, List<GridData>> rawGridData = null;

                using (MemoryStream ms = new MemoryStream(asset.bytes))
                {
                    try
                    {
                        // An exception is only logged. The null and count check below then reports
                        // failure, so Load falls back to the scene.
                        rawGridData = Serializer.Deserialize<Dictionary<string, List<GridData>>>(ms);
                    }
                    catch (Exception exc)
                    {
                        AppLog.Error(exc.Message);
                    }
                    ms.Close();
                }

                if (rawGridData != null && rawGridData.Count > 0)
                {
                    double timeTrackDeserialized = AppLog.GetTime();

                    bSuccess = true;

                    AppLog.Error(LogCat.PHYSICS, "physic loading done: " + rawGridData.Count);

                    // Bodies are created inside the load path, so a true result means Collections
                    // has already been filled.
                    CreateFinalTrackPhysic(rawGridData);

                    double timePhysicsCreated = AppLog.GetTime();

                    AppLog.Log(LogCat.PHYSICS, "Load Times: ");

                    AppLog.Log(LogCat.PHYSICS, "GetAsset = " + (timePathLoaded - timeStartLoading));

                    AppLog.Log(LogCat.PHYSICS, "Deserialize = " + (timeTrackDeserialized - timePathLoaded));

                    AppLog.Log(LogCat.PHYSICS, "CreateObject = " + (timePhysicsCreated - timeTrackDeserialized));
                }
                else
                {
                    AppLog.Error(LogCat.PHYSICS, "physic loading failed.");
                }
            }
            else
            {
                AppLog.Error(LogCat.PHYSICS, "physic asset not found.");
            }

            return bSuccess;
        }


        private void SaveTrackPhysic(Dictionary<string, List<GridData>> rawGridData)
        {
            AppLog.Error(LogCat.PHYSICS, "serializing physic ...");

            // Creates the map folder first so the FileStream below can open its path.
            if( !Directory.Exists( "Assets/Physic/" + m_map ))
            {
                Directory.CreateDirectory( "Assets/Physic/" + m_map );
            }

            // FileMode.Create replaces any existing asset. With an empty dictionary the file is
            // left empty and the next load fails.
            using (FileStream fs = new FileStream("Assets/Physic/" + m_map + "/" + trackPhysicsAssetName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (rawGridData.Count > 0)
                {
                    try
                    {
                        Serializer.Serialize(fs, rawGridData);
                        AppLog.Error(LogCat.PHYSICS, "serialized " + rawGridData.Count);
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
