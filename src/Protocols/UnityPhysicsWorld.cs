/*
 * Backs PhysicsWorld with the Jitter engine. Initialize creates the collision system and world,
 * and AddBody registers each PhysicsBody's engine body in the world and in a lookup from engine
 * body back to its wrapper. Advance pushes pending poses, steps the world and reads the poses
 * back. Raycast passes queries to the collision system and maps hit engine bodies back through the
 * lookup. The rest is ShapeFactory and its builders, which wrap Jitter shapes: point and sphere
 * builders make their shape at once, while compound and triangle-mesh builders collect data until
 * Build is called.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using Jitter;

namespace Protocols
{
    /// <summary>
    /// 物理系统
    /// </summary>
    public class UnityPhysicsWorld : PhysicsWorld
    {
#region Property

        /// <summary>
        /// 碰撞系统
        /// </summary>
        private Jitter.CollisionSystem collisionSystem;

		/// <summary>
		/// 物件实体
		/// </summary>
		Jitter.World world=null;
		public Jitter.World GetWorld(){return world;}
		protected void SetWorld(Jitter.World value){world=value;}

		/// <summary>
		/// 刚体到物件实体的映射
		/// </summary>
		private Dictionary<Jitter.RigidBody,PhysicsObject>	bodyLookup				= new Dictionary<Jitter.RigidBody,PhysicsObject>();

#endregion
	public UnityPhysicsWorld()
	{
		// Shapes made through shapeFactory are the builder types defined in this file.
		shapeFactory = new ShapeFactory();
	}
	public override void AddBody(PhysicsObject body)
	{
		base.AddBody(body);
		// Bodies added before Initialize, or whose engine body is null, stay only in the base
		// list; they are not simulated and Raycast cannot find them.
		if(this.GetWorld()!=null && body is PhysicsBody)
		{
			PhysicsBody unityBody = body as PhysicsBody;
			if(unityBody.engineBody!=null)
			{
				this.GetWorld().AddBody(unityBody.engineBody);
				bodyLookup.Add(unityBody.engineBody,unityBody);
			}
		}
	}
	public override bool RemoveAllBodies()
	{
		// The base call runs OnBodyRemoved for each body, which takes it out of the Jitter world
		// and the lookup before the world is dropped.
		base.RemoveAllBodies();	
		this.SetWorld(null);
		collisionSystem = null;
		return true;
	}
	public override PhysicsObject CreateBody(PhysicsShape shape,bool isKinematic)
	{
		// The body is tied to whichever world is current when it is created.
		return new PhysicsBody(shape,isKinematic,this.GetWorld());
	}
	public override bool Initialize()
	{
		base.Initialize();
		collisionSystem = new Jitter.DefaultCollisionSystem();
		this.SetWorld(new Jitter.World(collisionSystem));
		this.GetWorld().GetContactSettings().SetTolerance(0.1f);
		return true;
	}
	public override void OnBodyRemoved(PhysicsObject body)
	{
		if(this.GetWorld()!=null && body is PhysicsBody)
		{
			PhysicsBody unityBody = body as PhysicsBody;
			if(unityBody.engineBody!=null)
			{
				this.GetWorld().RemoveBody(unityBody.engineBody);
				bodyLookup.Remove(unityBody.engineBody);
			}
		}
		base.OnBodyRemoved(body);
	}
	public override bool Reset()
	{
		base.Reset();
		// Rebuilds the engine from scratch; all bodies are removed and must be added again.
		this.RemoveAllBodies();
		this.Initialize();
		return true;
	}
	public override void Advance()
	{
		// The order matters: poses set through each body's StateBuffer reach the engine before the
		// step, and results are copied back into the buffers after it, with the step counter
		// advanced in between.
		this.FinalizeBodies();
		if(this.GetWorld()!=null)
		{
			this.GetWorld().Step(timeStep,false);
		}
		base.Advance();
		this.UpdateBodies();
	}
	public override bool Raycast(out RayHit hit, GameServer.PositionSample start, GameServer.PositionSample end, uint mask, PhysicsWorld.BodyFilter filter)
	{		
		// The mask and filter are kept in fields because the engine's callback, FilterBody, reads
		// them through PassesFilter during the query.
		collisionMask = mask;
		Jitter.JVector origin=EngineConvert.ToJVector(start);
		// The direction is the full start-to-end vector, so a fraction in 0..1 lies on the
		// segment; hits beyond end are discarded below.
		Jitter.JVector direction=EngineConvert.ToJVector(end-start);
		bodyFilter=filter;
		Jitter.RigidBody hitBody;
		Jitter.JVector hitNormal;
		float fraction=0f;
		bool isHit=collisionSystem.Raycast(origin,direction,new Jitter.RaycastCallback(this.FilterBody),out hitBody,out hitNormal,out fraction);
		hit = new RayHit();
		if(isHit&& hitBody!=null && fraction<=1f)
		{
			hit.fraction=fraction;
			hit.normal=EngineConvert.ToPositionSample(hitNormal);hit.normal.Normalize();
			// Example: start (0, 0, 0), end (0, -10, 0) and fraction 0.3 give a hit point of (0,
			// -3, 0).
			hit.position=EngineConvert.ToPositionSample(origin+(direction*fraction));
			// Every hit engine body must be in bodyLookup, because the indexer is used without a
			// check.
			hit.body=bodyLookup[hitBody];
			// The body's own contact info takes priority; the shape's shapeInfo is used when it is
			// null.
			hit.contactInfo = hit.body.GetContactInfo()??hit.body.shape.shapeInfo;
			return true;
		}
		return false;
	}
	/// <summary>
	/// The collision system calls this for each candidate body.
	/// </summary>
	private bool FilterBody(Jitter.RigidBody rigidBody,Jitter.JVector normal,float fraction)
	{
		PhysicsObject body=bodyLookup[rigidBody];
		return PassesFilter(body,EngineConvert.ToPositionSample(normal),fraction);
	}
    }

    public class PointShapeBuilder : ShapeBuilder,IPointShapeBuilder
    {

#region Property
#endregion

        public PointShapeBuilder() { }

		public void SetPoint(GameServer.PositionSample point)
		{
			// The point is converted to a Jitter vector and wrapped at once; there is no Build
			// step.
			engineShape = new Jitter.PointShape(EngineConvert.ToJVector(point));
		}
    }

        /// <summary>
    /// Join碰撞物体
    /// </summary>
    public class CompoundShapeBuilder : ShapeBuilder,ICompoundShapeBuilder
    {

#region Property
		List<Jitter.CompoundShape.TransformedShape> children = new List<Jitter.CompoundShape.TransformedShape>();
#endregion

        public CompoundShapeBuilder() { }

		/// <summary>
		/// Children that are not ShapeBuilder instances are ignored. Each entry keeps the child's
		/// current engine shape together with its offset and orientation.
		/// </summary>
		public void AddChild(PhysicsShape child ,GameServer.PositionSample position,GameServer.Float4 rotation)
		{
			if(child is ShapeBuilder)
			{
				ShapeBuilder	shape = child as ShapeBuilder;
				Jitter.JVector	offset = EngineConvert.ToJVector(position);
				Jitter.JMatrix	orientation = EngineConvert.ToJMatrix(rotation);
				Jitter.CompoundShape.TransformedShape entry = 
					new Jitter.CompoundShape.TransformedShape(shape.engineShape,orientation,offset);
				children.Add(entry);
			}
		}

		public void RemoveChild(PhysicsShape child)
		{
			if(child is ShapeBuilder)
			{
				ShapeBuilder	shape = child as ShapeBuilder;
				// Removes every entry that shares the child's engine shape. The matches are copied
				// to a list first, because removing from children while enumerating the query
				// would throw.
				foreach(Jitter.CompoundShape.TransformedShape entry in (from item in children where item.GetShape() == shape.engineShape select item).ToList())
				{
					children.Remove(entry);
				}
			}
		}

		public void Build()
		{
			// With no children, engineShape is left as it was.
			if(children.Count>0)
				engineShape = new Jitter.CompoundShape(children);
		}
    }

        /// <summary>
    /// mesh碰撞体
    /// </summary>
    public class MeshShapeBuilder : ShapeBuilder,IMeshShapeBuilder
    {
        public MeshShapeBuilder() { }

		public bool SetMesh(UnityEngine.Mesh mesh , UnityEngine.Transform transform)
		{
			// The mesh must exist and have vertices; otherwise nothing is built and false is
			// returned. Vertices are scaled by the root object's localScale and offset by the
			// transform position, with no rotation, then wrapped in a convex hull.
			if(mesh && mesh.vertices.Length>0)
			{
				List<Jitter.JVector> points = new List<Jitter.JVector>();
				foreach(UnityEngine.Vector3 vertex in mesh.vertices)
				{
					UnityEngine.Vector3 point = vertex;

					if(transform != null)
					{
						point.Scale(transform.root.localScale);
						point += transform.position;
					}

					Jitter.JVector converted = EngineConvert.ToJVector(point);
					points.Add(converted);	
				}
				engineShape = new Jitter.ConvexHullShape(points);
				return true;
			}
			return false;
		}

    }
		/// <summary>
		/// CreateCompoundShape and CreateBodyMeshShape return builders whose Build has not been
		/// called, so their engine shape is made later.
		/// </summary>
		public class ShapeFactory : ShapeFactoryBase
		{
			public ShapeFactory()
			{
			}
			public override PhysicsShape CreatePointShape(GameServer.PositionSample point)
			{
				PointShapeBuilder builder = new PointShapeBuilder();
				builder.SetPoint(point);
				return builder;
			}
			public override PhysicsShape CreateCompoundShape(PhysicsShape child,GameServer.PositionSample position,GameServer.Float4 rotation)
			{
				CompoundShapeBuilder builder = new CompoundShapeBuilder();
				builder.AddChild(child,position,rotation);
				return builder;
			}
			public override PhysicsShape CreateMeshShape(UnityEngine.Mesh mesh,UnityEngine.Transform transform)
			{
				MeshShapeBuilder builder = new MeshShapeBuilder();
				builder.SetMesh(mesh,transform);
				return builder;
			}
			public override PhysicsShape CreateSphereShape(float radius)
			{
				SphereShapeBuilder builder = new SphereShapeBuilder();
				builder.SetRadius(radius);
				return builder;
			}
			public override PhysicsShape CreateBodyMeshShape(UnityEngine.Mesh mesh, UnityEngine.Transform transform)
			{
				MeshBodyBuilder builder = new MeshBodyBuilder();
				builder.SetMeshData(mesh,transform);
				return builder;
			}
		}


    public class SphereShapeBuilder : ShapeBuilder,ISphereShapeBuilder
    {

        public SphereShapeBuilder() { }

		public void SetRadius(float radius)
		{
			engineShape = new Jitter.SphereShape(radius);
		}
    }

    /// <summary>
    /// 凹型碰撞体
    /// </summary>
    public class MeshBodyBuilder : ShapeBuilder,IMeshBodyBuilder
    {

#region Property

		/// <summary>
		/// 三角形数组
		/// </summary>
		Octree.TriangleVertexIndices[] triangles;

		/// <summary>
		/// 顶点列表
		/// </summary>
		JVector[] vertices;

		/// <summary>
		/// 网格尺寸
		/// </summary>
		public float GridBoxSize = 5.0f;

		/// <summary>
		/// 使用网格
		/// </summary>
		private bool useGrid = true;

#endregion

        public MeshBodyBuilder() { }

		/// <summary>
		/// 添加三角形
		/// </summary>
		public bool SetMeshData(UnityEngine.Mesh mesh , UnityEngine.Transform transform)
		{
			// Can be called more than once. Each mesh's vertices and triangles are appended after
			// the ones already held, with its indices shifted by the earlier vertex count.
			if(mesh && mesh.vertices.Length>0 && mesh.triangles.Length>0)
			{
				//添加 vertice
				int vertexOffset=vertices==null?0:vertices.Length;
				JVector[] newVertices= new JVector[ vertexOffset + mesh.vertices.Length ];
				if(vertices!=null)
					vertices.CopyTo(newVertices,0);
				vertices=newVertices;
				global::b.AppLog.Log(LogCat.PHYSICS,"convert vertices(" + mesh.vertices.Length + ")");
				int index=0;
				foreach(UnityEngine.Vector3 vertex in mesh.vertices)
				{
					//创建世界坐标系下的点
					UnityEngine.Vector3 worldVertex = vertex;
					if(transform != null )
					{
						// World placement uses only lossyScale and position; rotation is not
						// applied.
						worldVertex.Scale( transform.lossyScale);
						worldVertex += transform.position;
					}
					JVector converted = EngineConvert.ToJVector(worldVertex);
					vertices[vertexOffset+index] = converted;
					index++;	
				}

				//添加 面
				global::b.AppLog.Log(LogCat.PHYSICS,"convert triangles(" + mesh.triangles.Length + ")");
				int[] meshTriangles = mesh.triangles;
				int triangleOffset=triangles==null?0:triangles.Length;
				Octree.TriangleVertexIndices[] newTriangles = new Octree.TriangleVertexIndices[ triangleOffset + meshTriangles.Length/3 ];
				if(triangles!=null)
					triangles.CopyTo(newTriangles,0);
				triangles=newTriangles;
				for(int i=0;i<meshTriangles.Length;i+=3)
				{
					// The second and third indices are swapped to flip the winding. For example,
					// with 100 earlier vertices, a Unity triangle (0, 1, 2) is stored as (100,
					// 102, 101).
					Octree.TriangleVertexIndices triangle = new Octree.TriangleVertexIndices(
						meshTriangles[i] + vertexOffset,
						meshTriangles[i+2] + vertexOffset,	//Unity3d 里面的面序列是是逆时针的，而我们要的是顺时针
						meshTriangles[i+1]+ vertexOffset);
					triangles[triangleOffset+i/3]=triangle;
				}
				return true;
			}
			return false;
		}

		public void Build()
		{

			// With useGrid, the mesh is split into a JGrid with cells of GridBoxSize; otherwise an
			// octree is built over copies of the arrays.
			if(!useGrid)
			{
			global::b.AppLog.Log(LogCat.PHYSICS,"Warning: using normal JOctree instead of JGrid -> could lead to problems on big meshes.");
				List<JVector>	vertexList = new List<JVector>(vertices);
				List<Octree.TriangleVertexIndices>	triangleList = new List<Octree.TriangleVertexIndices>(triangles);
				Octree 			octree=new Octree(vertexList,triangleList);
				engineShape = new Jitter.TriangleMeshShape(octree);
			}
			else
			{
				global::b.AppLog.Log("vertices: " + vertices.Length +" triangles: " + triangles.Length, null);
				JGrid 			grid = new JGrid(vertices , triangles,GridBoxSize);
				engineShape = new Jitter.GridData(grid);
			}

			// The arrays are released after building, so a later SetMeshData call starts a new
			// mesh instead of appending.
			vertices = null;
			triangles = null;
		}
    }


}
