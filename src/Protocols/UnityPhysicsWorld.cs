using System;

using System.Collections.Generic;
using System.Linq;
using App.AssetBundles;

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
        private StartMenu.ad collisionSystem;

		/// <summary>
		/// 物件实体
		/// </summary>
		App.AssetBundles.Bo scene=null;
		public App.AssetBundles.Bo GetElapsedTime(){return scene;}
		protected void SetScene(App.AssetBundles.Bo value){scene=value;}

		/// <summary>
		/// 刚体到物件实体的映射
		/// </summary>
		private Dictionary<App.AssetBundles.Bd,PhysicsObject>	bodyLookup				= new Dictionary<App.AssetBundles.Bd,PhysicsObject>();

#endregion
	public UnityPhysicsWorld()
	{
		shapeFactory = new ShapeFactory();
	}
	public override void AddBody(PhysicsObject body)
	{
		base.AddBody(body);
		if(this.GetElapsedTime()!=null && body is ED)
		{
			ED unityBody = body as ED;
			if(unityBody.VC!=null)
			{
				this.GetElapsedTime().a(unityBody.VC);
				bodyLookup.Add(unityBody.VC,unityBody);
			}
		}
	}
	public override bool RemoveAllBodies()
	{
		base.RemoveAllBodies();	
		this.SetScene(null);
		collisionSystem = null;
		return true;
	}
	public override PhysicsObject CreateBody(PhysicsShape shape,bool isKinematic)
	{
		return new ED(shape,isKinematic,this.GetElapsedTime());
	}
	public override bool Initialize()
	{
		base.Initialize();
		collisionSystem = new StartMenu.aF();
		this.SetScene(new App.AssetBundles.Bo(collisionSystem));
		this.GetElapsedTime().B().b(0.1f);
		return true;
	}
	public override void OnBodyRemoved(PhysicsObject body)
	{
		if(this.GetElapsedTime()!=null && body is ED)
		{
			ED unityBody = body as ED;
			if(unityBody.VC!=null)
			{
				this.GetElapsedTime().A(unityBody.VC);
				bodyLookup.Remove(unityBody.VC);
			}
		}
		base.OnBodyRemoved(body);
	}
	public override bool Reset()
	{
		base.Reset();
		this.RemoveAllBodies();
		this.Initialize();
		return true;
	}
	public override void Advance()
	{
		this.FinalizeBodies();
		if(this.GetElapsedTime()!=null)
		{
			this.GetElapsedTime().A(timeStep,false);
		}
		base.Advance();
		this.UpdateBodies();
	}
	public override bool Raycast(out RayHit hit, GameServer.PositionSample start, GameServer.PositionSample end, uint mask, PhysicsWorld.BodyFilter filter)
	{		
		collisionMask = mask;
		App.AssetBundles.BM origin=EE.A(start);
		App.AssetBundles.BM direction=EE.A(end-start);
		bodyFilter=filter;
		App.AssetBundles.Bd hitBody;
		App.AssetBundles.BM hitNormal;
		float fraction=0f;
		bool isHit=collisionSystem.A(origin,direction,new Tuning.eC(this.FilterBody),out hitBody,out hitNormal,out fraction);
		hit = new RayHit();
		if(isHit&& hitBody!=null && fraction<=1f)
		{
			hit.fraction=fraction;
			hit.normal=EE.a(hitNormal);hit.normal.Normalize();
			hit.position=EE.a(origin+(direction*fraction));
			hit.body=bodyLookup[hitBody];
			hit.contactInfo = hit.body.GetContactInfo()??hit.body.shape.shapeInfo;
			return true;
		}
		return false;
	}
	private bool FilterBody(App.AssetBundles.Bd rigidBody,App.AssetBundles.BM normal,float fraction)
	{
		PhysicsObject body=bodyLookup[rigidBody];
		return PassesFilter(body,EE.a(normal),fraction);
	}
    }

    public class PointShapeBuilder : Ed,Em
    {

#region Property
#endregion

        public PointShapeBuilder() { }

		public void SetPoint(GameServer.PositionSample point)
		{
			VD = new StartMenu.aK(EE.A(point));
		}
    }

        /// <summary>
    /// Join碰撞物体
    /// </summary>
    public class CompoundShapeBuilder : Ed,EN
    {

#region Property
		List<StartMenu.aL.al> children = new List<StartMenu.aL.al>();
#endregion

        public CompoundShapeBuilder() { }

		public void AddChild(PhysicsShape child ,GameServer.PositionSample position,GameServer.Float4 rotation)
		{
			if(child is Ed)
			{
				Ed	shape = child as Ed;
				App.AssetBundles.BM	offset = EE.A(position);
				App.AssetBundles.Bi	orientation = EE.a(rotation);
				StartMenu.aL.al entry = 
					new StartMenu.aL.al(shape.VD,orientation,offset);
				children.Add(entry);
			}
		}

		public void RemoveChild(PhysicsShape child)
		{
			if(child is Ed)
			{
				Ed	shape = child as Ed;
				foreach(StartMenu.aL.al entry in (from item in children where item.A() == shape.VD select item).ToList())
				{
					children.Remove(entry);
				}
			}
		}

		public void Build()
		{
			if(children.Count>0)
				VD = new StartMenu.aL(children);
		}
    }

        /// <summary>
    /// mesh碰撞体
    /// </summary>
    public class MeshShapeBuilder : Ed,En
    {
        public MeshShapeBuilder() { }

		public bool SetMesh(UnityEngine.Mesh mesh , UnityEngine.Transform transform)
		{
			if(mesh && mesh.vertices.Length>0)
			{
				List<App.AssetBundles.BM> points = new List<App.AssetBundles.BM>();
				foreach(UnityEngine.Vector3 vertex in mesh.vertices)
				{
					UnityEngine.Vector3 point = vertex;

					if(transform != null)
					{
						point.Scale(transform.root.localScale);
						point += transform.position;
					}

					App.AssetBundles.BM converted = EE.A(point);
					points.Add(converted);	
				}
				VD = new StartMenu.am(points);
				return true;
			}
			return false;
		}

    }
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


    public class SphereShapeBuilder : Ed,EO
    {

        public SphereShapeBuilder() { }

		public void SetRadius(float radius)
		{
			VD = new StartMenu.aP(radius);
		}
    }

    /// <summary>
    /// 凹型碰撞体
    /// </summary>
    public class MeshBodyBuilder : Ed,Eo
    {

#region Property

		/// <summary>
		/// 三角形数组
		/// </summary>
		BJ.Bj[] triangles;

		/// <summary>
		/// 顶点列表
		/// </summary>
		BM[] vertices;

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
			if(mesh && mesh.vertices.Length>0 && mesh.triangles.Length>0)
			{
				//添加 vertice
				int vertexOffset=vertices==null?0:vertices.Length;
				BM[] newVertices= new BM[ vertexOffset + mesh.vertices.Length ];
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
						worldVertex.Scale( transform.lossyScale);
						worldVertex += transform.position;
					}
					BM converted = EE.A(worldVertex);
					vertices[vertexOffset+index] = converted;
					index++;	
				}

				//添加 面
				global::b.AppLog.Log(LogCat.PHYSICS,"convert triangles(" + mesh.triangles.Length + ")");
				int[] meshTriangles = mesh.triangles;
				int triangleOffset=triangles==null?0:triangles.Length;
				BJ.Bj[] newTriangles = new BJ.Bj[ triangleOffset + meshTriangles.Length/3 ];
				if(triangles!=null)
					triangles.CopyTo(newTriangles,0);
				triangles=newTriangles;
				for(int i=0;i<meshTriangles.Length;i+=3)
				{
					BJ.Bj triangle = new BJ.Bj(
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

			if(!useGrid)
			{
			global::b.AppLog.Log(LogCat.PHYSICS,"Warning: using normal JOctree instead of JGrid -> could lead to problems on big meshes.");
				List<BM>	vertexList = new List<BM>(vertices);
				List<BJ.Bj>	triangleList = new List<BJ.Bj>(triangles);
				BJ 			octree=new BJ(vertexList,triangleList);
				VD = new StartMenu.aQ(octree);
			}
			else
			{
				global::b.AppLog.Log("vertices: " + vertices.Length +" triangles: " + triangles.Length, null);
				BH 			grid = new BH(vertices , triangles,GridBoxSize);
				VD = new StartMenu.GridData(grid);
			}

			vertices = null;
			triangles = null;
		}
    }


}
