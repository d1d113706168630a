/*
 * Client-side helpers for a game server. PolygonShape fits a least-squares mapping from paired 2D
 * points to 3D positions and merges shapes that share a point. EditionSettings and ConfigHolder
 * resolve edition data and keep an XML config in a file or in PlayerPrefs. EventStream records
 * frame-stamped input events and position states, and read cursors replay them. The other classes
 * are Network.Command subclasses: each adds named parameters in its constructor and parses
 * positional response fields in ReadResponse, which returns false on a server error or bad data.
 * GetRankingCommand.RankingEntry.Parse is the entry parser that the ghost commands reuse.
 */
namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// Points2D and Points3D are parallel lists: entry i of each describes the same point, and
	/// every method indexes both with one index, so they must stay the same length.
	/// </summary>
	public class PolygonShape
	{
		public List<Vector2> Points2D = new List<Vector2>();
		public List<Vector3> Points3D = new List<Vector3>();

		public PolygonShape()
		{
		}

		/// <summary>
		/// Fits world = c0 + c1*u + c2*v by least squares over the stored pairs, once each for x, y
		/// and z, then evaluates the fit at the four corners. Corner coordinates are relative to
		/// the integer cell holding the mean of the 2D points, so that cell offset is added back
		/// before evaluation.
		/// </summary>
		public List<Vector3> ProjectToWorld(Vector2[] corners)
		{
			global::b.AppLog.Assert(corners.Length == 4, "VTPoly.CalcWorldRect(): AdRect does not have 4 corners.");
			Matrix design = new Matrix(0, 0);
			Vector values = new Vector(0);
			values.Resize(this.Points3D.Count);
			design.Resize(this.Points3D.Count, 3);
			Vector row = new Vector(0);
			row.Resize(3);
			Vector coefficientsX = new Vector(0);
			Vector coefficientsY = new Vector(0);
			Vector coefficientsZ = new Vector(0);
			coefficientsX.Resize(3);
			coefficientsY.Resize(3);
			coefficientsZ.Resize(3);
			int rowIndex;
			// Each design row is [1, u, v], which gives a constant term and one slope per planar
			// axis. With fewer than three points, or with all 2D points on one line, AᵀA is
			// singular and cannot be inverted.
			for (rowIndex = 0; rowIndex < this.Points3D.Count; rowIndex++)
			{
				row.Set(0, 1d);
				row.Set(1, this.Points2D[rowIndex].x);
				row.Set(2, this.Points2D[rowIndex].y);
				design.SetRow(rowIndex, row);
			}
			Matrix transposed = design.Transposed();
			Matrix inverse = new Matrix(0, 0);
			(transposed * design).TryInvert(ref inverse);
			// pseudoInverse = (AᵀA)⁻¹Aᵀ is the normal-equation solution. It is computed once and
			// reused for all three axes: multiplying it by a column of world values yields that
			// axis's three coefficients.
			Matrix pseudoInverse = inverse * transposed;
			double centerX = 0d;
			double centerY = 0d;
			int sumIndex;
			for (sumIndex = 0; sumIndex < this.Points3D.Count; sumIndex++)
			{
				centerX += this.Points2D[sumIndex].x;
				centerY += this.Points2D[sumIndex].y;
			}
			// The divisor is Points3D.Count, which equals the Points2D count by the parallel-list
			// rule.
			centerX /= this.Points3D.Count;
			centerY /= this.Points3D.Count;
			// Truncates toward zero, then steps down one for a negative mean, so 2.7 gives 2 and
			// -0.3 gives -1. TryMerge uses the same cell rule.
			int offsetX = (int) centerX;
			if (centerX < 0d)
			{
				offsetX--;
			}
			int offsetY = (int) centerY;
			if (centerY < 0d)
			{
				offsetY--;
			}
			int xIndex;
			// The values buffer is reused for x, y and z. Each loop overwrites all Points3D.Count
			// entries, so no value from the previous axis remains.
			for (xIndex = 0; xIndex < this.Points3D.Count; xIndex++)
			{
				values.Set(xIndex, this.Points3D[xIndex].x);
			}
			coefficientsX = pseudoInverse * values;
			int yIndex;
			for (yIndex = 0; yIndex < this.Points3D.Count; yIndex++)
			{
				values.Set(yIndex, this.Points3D[yIndex].y);
			}
			coefficientsY = pseudoInverse * values;
			int zIndex;
			for (zIndex = 0; zIndex < this.Points3D.Count; zIndex++)
			{
				values.Set(zIndex, this.Points3D[zIndex].z);
			}
			coefficientsZ = pseudoInverse * values;
			List<Vector3> result = new List<Vector3>();
			int cornerIndex;
			for (cornerIndex = 0; cornerIndex < 4; cornerIndex++)
			{
				// Example for x: with coefficients (1, 2, 0), offsetX 3 and corner x 0.5, the
				// result is 1 + 2*(0.5+3) + 0 = 8. Results keep the order of the corners passed
				// in.
				result.Add(new Vector3((float) (coefficientsX.Get(0) + coefficientsX.Get(1) * ((double) corners[cornerIndex].x + (double) offsetX) + coefficientsX.Get(2) * ((double) corners[cornerIndex].y + (double) offsetY)), (float) (coefficientsY.Get(0) + coefficientsY.Get(1) * ((double) corners[cornerIndex].x + (double) offsetX) + coefficientsY.Get(2) * ((double) corners[cornerIndex].y + (double) offsetY)), (float) (coefficientsZ.Get(0) + coefficientsZ.Get(1) * ((double) corners[cornerIndex].x + (double) offsetX) + coefficientsZ.Get(2) * ((double) corners[cornerIndex].y + (double) offsetY))));
			}
			return result;
		}

		/// <summary>
		/// Merges other into this shape only when both 2D means fall in the same integer cell and
		/// some index pair matches in both world and planar position. On success all of other's
		/// points are appended, shared ones included, so the merged shape holds duplicates. The
		/// other shape's lists are only read.
		/// </summary>
		public bool TryMerge(ref GameServer.PolygonShape other)
		{
			Vector2 center = this.GetCenter();
			Vector2 otherCenter = other.GetCenter();
			int cellX = (int) center.x;
			if (center.x < 0f)
			{
				cellX--;
			}
			int cellY = (int) center.y;
			if (center.y < 0f)
			{
				cellY--;
			}
			int otherCellX = (int) otherCenter.x;
			if (otherCenter.x < 0f)
			{
				otherCellX--;
			}
			int otherCellY = (int) otherCenter.y;
			if (otherCenter.y < 0f)
			{
				otherCellY--;
			}
			// Example: means (1.2, 0.5) and (1.9, 0.1) both lie in cell (1, 0) and go on to the
			// point test. A mean of (-0.2, 0.5) lies in cell (-1, 0) and is rejected.
			if (cellX != otherCellX || cellY != otherCellY)
			{
				return false;
			}
			bool sharesPoint = false;
			// The inner break exits only the inner loop, so the flag check below is needed to stop
			// the outer loop at the first match.
			for (int pointIndex = 0; pointIndex < this.Points3D.Count; pointIndex++)
			{
				for (int otherIndex = 0; otherIndex < other.Points3D.Count; otherIndex++)
				{
					if (this.IsSamePoint(this.Points3D[pointIndex], other.Points3D[otherIndex], this.Points2D[pointIndex], other.Points2D[otherIndex]))
					{
						sharesPoint = true;
						break;
					}
				}
				if (sharesPoint)
				{
					break;
				}
			}
			if (!sharesPoint)
			{
				return false;
			}
			for (int addIndex = 0; addIndex < other.Points3D.Count; addIndex++)
			{
				this.Points3D.Add(new Vector3(other.Points3D[addIndex].x, other.Points3D[addIndex].y, other.Points3D[addIndex].z));
				this.Points2D.Add(new Vector2(other.Points2D[addIndex].x, other.Points2D[addIndex].y));
			}
			return true;
		}

		private bool IsSamePoint(Vector3 position, Vector3 otherPosition, Vector2 point, Vector2 otherPoint)
		{
			// Unity's == on vectors allows a very small tolerance instead of requiring exact
			// equality. Both the world and the planar positions must agree.
			return position == otherPosition && point == otherPoint;
		}

		/// <summary>
		/// Mean of the planar points. An empty shape yields the origin, which TryMerge then places
		/// in cell (0, 0).
		/// </summary>
		private Vector2 GetCenter()
		{
			if (this.Points2D.Count == 0)
			{
				return new Vector2(0f, 0f);
			}
			Vector2 sum = this.Points2D[0];
			for (int index = 1; index < this.Points2D.Count; index++)
			{
				sum += this.Points2D[index];
			}
			return sum / this.Points2D.Count;
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	public class EditionSettings : App.AssetBundles.GameInfoState
	{
		/// <summary>
		/// Set by SetEdition. GetTrackId and GetTrackName dereference it, so they need a successful
		/// SetEdition first.
		/// </summary>
		public XmlAppEdition Edition;

		public EditionSettings()
		{
		}

		/// <summary>
		/// Joins GameId, the client version from the OnlineUpdateManager state and the package id
		/// with dots. When global::b.AppLog.kc is set, a fixed key is returned instead.
		/// string.Concat over object[] calls ToString on each part.
		/// </summary>
		public string GetSettingsKey()
		{
			if (global::b.AppLog.kc)
			{
				return "developer.1.developer";
			}
			return string.Concat(new object[]{this.GameId, ".", State.GetState<Persistence.OnlineUpdateManager>().GetClientVersion(), ".", this.GetPackageId()});
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			// The base runs first, then GameId is copied out. The explicit cast throws
			// InvalidCastException if GameSettings holds another type.
			this.GameId = ((XmlGameSettings) this.GameSettings).GameId;
		}

		/// <summary>
		/// Returns the Id of the first track whose Name is equal by ordinal string comparison, or
		/// -1 if none matches. The foreach returns on the first element, so later duplicates are
		/// ignored.
		/// </summary>
		public int GetTrackId(string name)
		{
			IEnumerable<XmlAppTrack> tracks = System.Linq.Enumerable.Where<XmlAppTrack>(this.Edition.GetTracks(), delegate(XmlAppTrack candidate)
			{
				return candidate.Name == name;
			});
			foreach (XmlAppTrack track in tracks)
			{
				return track.Id;
			}
			return -1;
		}

		/// <summary>
		/// Mirror of GetTrackId: the first track with a matching Id wins, and no match yields an
		/// empty string, not null.
		/// </summary>
		public string GetTrackName(int id)
		{
			IEnumerable<XmlAppTrack> tracks = System.Linq.Enumerable.Where<XmlAppTrack>(this.Edition.GetTracks(), delegate(XmlAppTrack candidate)
			{
				return candidate.Id == id;
			});
			foreach (XmlAppTrack track in tracks)
			{
				return track.Name;
			}
			return string.Empty;
		}

		/// <summary>
		/// Both early returns leave any previous Edition untouched. An unknown name overwrites
		/// Edition with null after the error is logged.
		/// </summary>
		public void SetEdition(string edition)
		{
			if (string.IsNullOrEmpty(edition))
			{
				global::b.AppState.LogSetupError("can not set empty edition");
				return;
			}
			XmlAppSectionEditions editions = ConfigApp.Get<XmlAppSectionEditions>();
			if (editions == null)
			{
				global::b.AppState.LogSetupError("could not obtain XmlAppSectionEditions");
				return;
			}
			this.Edition = editions.GetEdition(edition);
			if (this.Edition == null)
			{
				global::b.AppState.LogSetupError("Edition " + edition + " specified in GameSettings for package " + this.Package.TemplateId + " is not defined");
			}
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// Lifecycle: OnEnable2 loads stored data, the first Config call resolves defaults and gaps,
	/// and OnDisable2 saves. CurrentConfig can be null until Config has run.
	/// </summary>
	public class ConfigHolder<TConfig> : State where TConfig : XmlSection, new()
	{
		protected TConfig CurrentConfig;

		private bool firstAccess = true;

		public ConfigHolder()
		{
		}

		/// <summary>
		/// The first call decides the result. If nothing was loaded, it uses a copy built from
		/// ConfigApp's config, or an empty instance if that fails. If something was loaded, its
		/// null fields are filled from ConfigApp. Either way Save writes the result back.
		/// firstAccess is cleared before Save because Save calls Config again, which would
		/// otherwise repeat this block.
		/// </summary>
		public TConfig Config()
		{
			if (this.firstAccess)
			{
				this.firstAccess = false;
				if (this.CurrentConfig == null)
				{
					this.LoadDefault();
					if (this.CurrentConfig == null)
					{
						global::b.AppLog.Log(typeof(TConfig).Name + ": fallback to empty config", null);
						this.CurrentConfig = Activator.CreateInstance<TConfig>();
					}
				}
				else
				{
					// Loaded values win. Only gaps in the stored config are filled from the
					// application's config.
					GameServer.ConfigHolder<TConfig>.MergeFields(this.CurrentConfig, ConfigApp.Get<TConfig>());
				}
				this.Save();
			}
			return this.CurrentConfig;
		}

		public override void OnDisable2()
		{
			State.GetState<GameServer.AdTextureCache>().A(true);
			// Save goes through Config, so a holder that was never read still resolves its config
			// and writes it here.
			this.Save();
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			// Load only sets CurrentConfig. Merging and the empty fallback wait for the first
			// Config call.
			this.Load();
		}

		protected virtual void Load()
		{
			if (this.UsesPlayerPrefs())
			{
				this.LoadFromPlayerPrefs();
				return;
			}
			this.LoadFromFile();
		}

		protected void LoadDefault()
		{
			// Serializes the application's TConfig to XML text and parses it back. A failed parse
			// or a result of another type (through as) leaves null and logs an error.
			this.CurrentConfig = XmlTools.LoadXmlFromString(XmlTools.This.SaveXml(ConfigApp.Get<TConfig>()), null, false) as TConfig;
			if (this.CurrentConfig == null)
			{
				global::b.AppLog.Error("Failed to load default config", null);
			}
		}

		public virtual void Save()
		{
			if (this.UsesPlayerPrefs())
			{
				this.SaveToPlayerPrefs();
				return;
			}
			// The file name is the XML type name of TConfig plus .xml. The PlayerPrefs branch
			// instead keys on the CLR type name.
			XmlTools.This.SaveXml(this.GetFileBaseName() + ".xml", this.Config());
		}

		protected virtual bool UsesPlayerPrefs()
		{
			// Web player, iPhone and Android use PlayerPrefs. Every other platform uses the file.
			// Subclasses can override the choice.
			return Application.isWebPlayer || Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer || Application.platform == UnityEngine.RuntimePlatform.Android;
		}

		/// <summary>
		/// Fills null fields of target from source, recursing into fields that are set on both
		/// sides. Nothing happens if either side is null or their runtime types differ.
		/// </summary>
		private static void MergeFields(object target, object source)
		{
			if (target == null || source == null || target.GetType() != source.GetType())
			{
				return;
			}
			// DeclaredOnly skips public fields inherited from base classes at every level of the
			// recursion.
			System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public;
			foreach (System.Reflection.FieldInfo field in target.GetType().GetFields(flags))
			{
				// IsNotSerialized is true for fields marked [NonSerialized], so those are never
				// merged.
				if (field.IsNotSerialized)
				{
					continue;
				}
				object targetValue = field.GetValue(target);
				object sourceValue = field.GetValue(source);
				if (sourceValue == null)
				{
					continue;
				}
				if (targetValue == null)
				{
					// The source object itself is assigned, so target and source then share that
					// reference.
					field.SetValue(target, sourceValue);
					continue;
				}
				// Strings and primitives declare no public instance fields, so a non-null value
				// such as 5 or "abc" in target is kept and the source value ignored. Only nested
				// objects have their null members filled.
				GameServer.ConfigHolder<TConfig>.MergeFields(targetValue, sourceValue);
			}
		}

		private string GetFileBaseName()
		{
			return XmlTools.GetXmlTypeName(typeof(TConfig));
		}

		private void LoadFromFile()
		{
			string path = this.GetFileBaseName() + ".xml";
			// A missing file leaves CurrentConfig unchanged. Content of another type becomes null
			// through as.
			if (System.IO.File.Exists(path))
			{
				this.CurrentConfig = XmlTools.LoadXml(path, null, true) as TConfig;
			}
		}

		private void LoadFromPlayerPrefs()
		{
			string xml = PlayerPrefs.GetString(typeof(TConfig).Name, string.Empty);
			if (!string.IsNullOrEmpty(xml))
			{
				this.CurrentConfig = XmlTools.LoadXmlFromString(xml, null, true) as TConfig;
			}
		}

		private void SaveToPlayerPrefs()
		{
			// Any exception from serializing or storing is logged and swallowed, so Save never
			// throws from this branch.
			try
			{
				PlayerPrefs.SetString(typeof(TConfig).Name, XmlTools.This.SaveXml(this.Config()));
			}
			catch (System.Exception exception)
			{
				global::b.AppLog.Error("Failed to save " + typeof(TConfig).Name + " to PlayerPrefs", exception, null);
			}
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// Holds two append-only lists, events and states, each expected in frame order and each with
	/// its own read cursor. ProtoMember numbers define the serialized layout. The cursors
	/// EventIndex and StateIndex have no ProtoMember, so they are not serialized.
	/// </summary>
	[ProtoBuf.ProtoContract]
	public class EventStream
	{
		[ProtoBuf.ProtoMember(1)]
		public int Version
		{
			get
			{
				return this.version;
			}
			protected set
			{
				this.version = value;
			}
		}

		[ProtoBuf.ProtoMember(2)]
		protected System.Collections.Generic.List<EventStream.InputEvent> Events = new System.Collections.Generic.List<EventStream.InputEvent>();

		[ProtoBuf.ProtoMember(3)]
		protected int LastEventFrame;

		[ProtoBuf.ProtoMember(4)]
		protected int LastStateFrame;

		/// <summary>
		/// Index of the next event to read. It equals the event count once every event has been
		/// read.
		/// </summary>
		protected int EventIndex;

		protected int StateIndex;

		[ProtoBuf.ProtoMember(5)]
		protected System.Collections.Generic.List<EventStream.StateChange> States = new System.Collections.Generic.List<EventStream.StateChange>();

		private int version;

		private const int CurrentVersion = 2;

		private const char EndMarker = '\u00ff';

		public EventStream()
		{
			// Every new stream gets version 2. The protected setter leaves later changes to
			// subclasses and the serializer.
			this.Version = CurrentVersion;
		}

		public int GetEventCount()
		{
			return this.Events.Count;
		}

		public EventStream.InputEvent GetEvent(int index)
		{
			return this.Events[index];
		}

		/// <summary>
		/// Appends through AddEvent and AddState, so each FrameDelta is recomputed against this
		/// stream's last entry, and nothing is sorted. Example: if this stream ends at frame 100
		/// and other's first event is at 40, that event gets delta -60 and the list is no longer in
		/// frame order.
		/// </summary>
		public void Merge(ref GameServer.EventStream other)
		{
			if (other == null)
			{
				return;
			}
			for (int i = 0; i < other.GetEvents().Count; i++)
			{
				EventStream.InputEvent inputEvent = other.GetEvents()[i];
				this.AddEvent(inputEvent.Frame, inputEvent.Key, inputEvent.Value);
			}
			for (int k = 0; k < other.States.Count; k++)
			{
				this.AddState(other.States[k].Frame, other.States[k].State);
			}
		}

		/// <summary>
		/// Resets both cursors, both frame counters and both lists. Version is left as it is.
		/// </summary>
		public void Clear()
		{
			this.EventIndex = 0;
			this.StateIndex = 0;
			this.LastEventFrame = 0;
			this.LastStateFrame = 0;
			this.Events.Clear();
			this.States.Clear();
		}

		/// <summary>
		/// Copies entries with fromFrame &lt;= Frame &lt; toFrame into a new stream. The slice
		/// starts empty, so its first event's delta equals its frame: slicing events at 5, 12 and
		/// 20 with (10, 20) keeps only frame 12, with delta 12.
		/// </summary>
		public GameServer.EventStream Slice(int fromFrame, int toFrame)
		{
			GameServer.EventStream slice = new GameServer.EventStream();
			for (int i = 0; i < this.Events.Count; i++)
			{
				EventStream.InputEvent inputEvent = this.Events[i];
				if (inputEvent.Frame < fromFrame)
				{
					continue;
				}
				if (inputEvent.Frame >= toFrame)
				{
					continue;
				}
				slice.AddEvent(this.Events[i].Frame, this.Events[i].Key, this.Events[i].Value);
			}
			for (int j = 0; j < this.States.Count; j++)
			{
				EventStream.StateChange change = this.States[j];
				if (change.Frame < fromFrame)
				{
					continue;
				}
				if (change.Frame >= toFrame)
				{
					continue;
				}
				slice.AddState(this.States[j].Frame, this.States[j].State);
			}
			return slice;
		}

		/// <summary>
		/// Moves StateIndex forward to the first later state whose Frame exceeds frame, or to the
		/// last index. Example with frames [10, 20, 30] and the cursor at 0: AdvanceState(20) skips
		/// index 1 (20 &lt;= 20) and stops at index 2. AdvanceState(50) runs past the end and
		/// clamps to 2.
		/// </summary>
		public void AdvanceState(int frame)
		{
			if (this.States.Count == 0)
			{
				return;
			}
			if (StateIndex >= this.States.Count)
			{
				StateIndex = this.States.Count - 1;
			}
			bool searching;
			for (searching = true; searching; )
			{
				searching = true;
				// The cursor is incremented before any test, so the state at the starting index is
				// never examined.
				StateIndex++;
				if (StateIndex >= this.States.Count)
				{
					StateIndex = this.States.Count - 1;
					searching = false;
					continue;
				}
				EventStream.StateChange change = this.States[StateIndex];
				int changeFrame = change.Frame;
				if (changeFrame <= frame)
				{
					continue;
				}
				searching = false;
			}
		}

		/// <summary>
		/// Same search as AdvanceState, applied to EventIndex and the event list.
		/// </summary>
		public void AdvanceEvent(int frame)
		{
			if (this.GetEventCount() == 0)
			{
				return;
			}
			if (EventIndex >= this.GetEventCount())
			{
				EventIndex = this.GetEventCount() - 1;
			}
			bool searching;
			for (searching = true; searching; )
			{
				searching = true;
				EventIndex++;
				if (EventIndex >= this.GetEventCount())
				{
					EventIndex = this.GetEventCount() - 1;
					searching = false;
					continue;
				}
				if (this.Events[EventIndex].Frame <= frame)
				{
					continue;
				}
				searching = false;
			}
		}

		public System.Collections.Generic.List<EventStream.InputEvent> GetEvents()
		{
			return this.Events;
		}

		/// <summary>
		/// Largest frame among the last event and the last state, which assumes both lists end with
		/// their highest frame. Returns 0 when both are empty.
		/// </summary>
		public int GetLastFrame()
		{
			int lastFrame = 0;
			if (this.GetEventCount() > 0)
			{
				lastFrame = this.Events[this.GetEventCount() - 1].Frame;
			}
			if (this.States.Count > 0)
			{
				EventStream.StateChange lastChange = this.States[this.States.Count - 1];
				if (lastChange.Frame > lastFrame)
				{
					lastFrame = this.States[this.States.Count - 1].Frame;
				}
			}
			return lastFrame;
		}

		public int CurrentEventFrame()
		{
			// Returns -1 once every event has been read.
			if (EventIndex >= this.GetEventCount())
			{
				return -1;
			}
			return this.Events[EventIndex].Frame;
		}

		public System.Collections.Generic.List<EventStream.StateChange> GetStates()
		{
			return this.States;
		}

		/// <summary>
		/// FrameDelta is the gap to the previous last event, or the frame itself when the list is
		/// empty. Adding frames 5 and then 12 stores deltas 5 and 7.
		/// </summary>
		public void AddEvent(int frame, int key, float value)
		{
			EventStream.InputEvent inputEvent = default(EventStream.InputEvent);
			int previousFrame = 0;
			if (this.Events.Count > 0)
			{
				previousFrame = this.Events[this.Events.Count - 1].Frame;
			}
			inputEvent.Frame = frame;
			inputEvent.Key = key;
			inputEvent.Value = value;
			inputEvent.FrameDelta = frame - previousFrame;
			this.Events.Add(inputEvent);
		}

		public void AddState(int frame, PositionSample state)
		{
			EventStream.StateChange change = default(EventStream.StateChange);
			int previousFrame = 0;
			if (this.States.Count > 0)
			{
				previousFrame = this.States[this.States.Count - 1].Frame;
			}
			change.Frame = frame;
			change.FrameDelta = frame - previousFrame;
			change.State = state;
			this.States.Add(change);
		}

		/// <summary>
		/// Returns at most one event per call, so callers repeat the call to drain several events
		/// on the same frame. If the cursor's event is on another frame, the cursor stays put,
		/// false is returned with key -1 and value 0, and an error is logged only when the
		/// requested frame is already past that event.
		/// </summary>
		public bool ReadEvent(int frame, out int key, out float value)
		{
			key = -1;
			value = 0f;
			if (EventIndex >= this.GetEventCount())
			{
				return false;
			}
			EventStream.InputEvent inputEvent = this.Events[EventIndex];
			if (inputEvent.Frame != frame)
			{
				if (frame > inputEvent.Frame)
				{
					global::b.AppLog.Error("KeyEventStream::ReadEvent: missed events, frame=" + frame + ", event=" + inputEvent.Frame, null);
				}
				return false;
			}
			key = inputEvent.Key;
			value = inputEvent.Value;
			EventIndex++;
			return true;
		}

		/// <summary>
		/// Same contract as ReadEvent for states. On false, state is PositionSample.Zero.
		/// </summary>
		public bool ReadState(int frame, out PositionSample state)
		{
			state = PositionSample.Zero;
			if (StateIndex >= this.States.Count)
			{
				return false;
			}
			EventStream.StateChange change = this.States[StateIndex];
			if (change.Frame != frame)
			{
				if (frame > change.Frame)
				{
					global::b.AppLog.Error("KeyEventStream::ReadState: missed events, frame=" + frame + ", event=" + change.Frame, null);
				}
				return false;
			}
			state = change.State;
			StateIndex++;
			return true;
		}

		/// <summary>
		/// Moves StateIndex back to the first entry whose Frame is at least frame. Example with
		/// frames [10, 20, 30] and the cursor at 2: RewindState(20) passes index 1, finds 10 &lt;
		/// 20 at index 0 and settles on 1. RewindState(5) runs below 0 and clamps to 0.
		/// </summary>
		public void RewindState(int frame)
		{
			if (this.States.Count == 0)
			{
				return;
			}
			if (StateIndex >= this.States.Count)
			{
				StateIndex = this.States.Count - 1;
			}
			bool searching;
			for (searching = true; searching; )
			{
				searching = true;
				StateIndex--;
				if (StateIndex < 0)
				{
					StateIndex = 0;
					searching = false;
					continue;
				}
				EventStream.StateChange change = this.States[StateIndex];
				int changeFrame = change.Frame;
				if (changeFrame >= frame)
				{
					continue;
				}
				StateIndex++;
				searching = false;
			}
		}

		/// <summary>
		/// Same backward search as RewindState, applied to EventIndex and the event list.
		/// </summary>
		public void RewindEvent(int frame)
		{
			if (this.GetEventCount() == 0)
			{
				return;
			}
			if (EventIndex >= this.GetEventCount())
			{
				EventIndex = this.GetEventCount() - 1;
			}
			bool searching;
			for (searching = true; searching; )
			{
				searching = true;
				EventIndex--;
				if (EventIndex < 0)
				{
					EventIndex = 0;
					searching = false;
					continue;
				}
				if (this.Events[EventIndex].Frame >= frame)
				{
					continue;
				}
				EventIndex++;
				searching = false;
			}
		}

		/// <summary>
		/// Serialized numbers follow the ProtoMember values, not declaration order: Frame 1,
		/// FrameDelta 2, Key 3, Value 4. Renumbering would break streams stored earlier.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public struct InputEvent
		{
			[ProtoBuf.ProtoMember(1)]
			public int Frame;

			[ProtoBuf.ProtoMember(4)]
			public float Value;

			[ProtoBuf.ProtoMember(2)]
			public int FrameDelta;

			[ProtoBuf.ProtoMember(3)]
			public int Key;
		}

		/// <summary>
		/// The wire layout is Frame 1, FrameDelta 2, State 3, independent of field order.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public struct StateChange
		{
			[ProtoBuf.ProtoMember(2)]
			public int FrameDelta;

			[ProtoBuf.ProtoMember(3)]
			public PositionSample State;

			[ProtoBuf.ProtoMember(1)]
			public int Frame;
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	public class DigaStatsCommand : Network.Command
	{
		/// <summary>
		/// Sends the data and edition parameters. ReadResponse succeeds exactly when the server
		/// reported no error.
		/// </summary>
		public DigaStatsCommand(State state, string data, string edition) : base(state, "stats_diga")
		{
			this.AddParameter("data", data);
			this.AddParameter("edition", edition);
		}

		public override bool ReadResponse()
		{
			return !this.HasError();
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	public class FacebookConnectCommand : Network.Command
	{
		private string facebookId;

		/// <summary>
		/// Passes a null state to the base command and keeps the id so callers can read it back
		/// after the request.
		/// </summary>
		public FacebookConnectCommand(string facebookId) : base(null, "facebookconnect")
		{
			this.SetFacebookId(facebookId);
			this.AddParameter("fbid", facebookId);
		}

		public string GetFacebookId()
		{
			return this.facebookId;
		}

		private void SetFacebookId(string facebookId)
		{
			this.facebookId = facebookId;
		}

		public override bool ReadResponse()
		{
			return !this.HasError();
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	public class CompetitionCalendarCommand : Network.Command
	{
		public DateTime Timestamp;

		public string Season;

		public double Offset;

		public CompetitionCalendarCommand(State state, string edition) : base(state, "getcompetitioncalendar")
		{
			this.AddParameter("edition", edition);
		}

		/// <summary>
		/// A response with two or fewer fields counts as success but leaves Timestamp, Season and
		/// Offset at their defaults. Otherwise field 0 is a millisecond count since the Unix epoch
		/// and field 1 is the season. long.Parse throws on non-numeric text, and nothing here
		/// catches it.
		/// </summary>
		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			int fieldCount = this.GetFieldCount();
			if (fieldCount <= 2)
			{
				return true;
			}
			string timestampText;
			this.GetPositional(0, out timestampText);
			long milliseconds = long.Parse(timestampText);
			// The epoch has unspecified kind, which ToLocalTime treats as UTC. For example,
			// 86400000 becomes one day after the epoch in UTC, then shifted to local time.
			DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
			this.Timestamp = epoch.AddMilliseconds(milliseconds).ToLocalTime();
			// Records the value of global::b.AppLog.GetTime() at the moment the response is
			// parsed.
			this.Offset = global::b.AppLog.GetTime();
			this.GetPositional(1, out this.Season);
			return true;
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	public class GetGhostCommand : Network.Command
	{
		/// <summary>
		/// AddModeParameters compares these values numerically, so their order matters. Modes up to
		/// BEST send no parameter, TIME sends milliseconds, and the rest send the raw text.
		/// </summary>
		public enum GhostModes : int
		{
			_invalid = -1,
			NOGHOST = 0,
			NEXT = 1,
			BEST = 2,
			RANK = 3,
			NAME = 4,
			TIME = 5,
			QUANTITY = 6
		}

		public System.Collections.Generic.List<GetRankingCommand.RankingEntry> Ghosts = new System.Collections.Generic.List<GetRankingCommand.RankingEntry>();

		public string Ghost;

		public string Owner;

		public GetGhostCommand(State state, GameServer.GetGhostCommand.GhostModes mode, string parameter, int trackId, int weatherId) : base(state, "getghost")
		{
			this.AddModeParameters(mode, parameter);
			this.AddParameter("trackid", trackId);
			this.AddParameter("weatherid", weatherId);
		}

		/// <summary>
		/// isPrivate selects the parameter name privatetournamentid instead of tournamentid. The
		/// value is the same id.
		/// </summary>
		public GetGhostCommand(State state, GameServer.GetGhostCommand.GhostModes mode, string parameter, int tournamentId, bool isPrivate) : base(state, "getghost")
		{
			this.AddModeParameters(mode, parameter);
			this.AddParameter(!isPrivate ? "tournamentid" : "privatetournamentid", tournamentId);
		}

		/// <summary>
		/// Needs more than two fields: the ghost, its owner, and a list of ranking entries.
		/// </summary>
		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			int fieldCount = this.GetFieldCount();
			if (fieldCount <= 2)
			{
				return false;
			}
			this.GetPositional(0, out this.Ghost);
			this.GetPositional(1, out this.Owner);
			string entriesText;
			this.GetPositional(2, out entriesText);
			// The first entry that fails to parse returns false, keeping the entries already
			// added. Ghosts is not cleared here, so a second call appends to earlier results.
			global::b.ListReader reader = new global::b.ListReader(ref entriesText);
			for (; reader.HasNext(); )
			{
				string entryText = reader.Next();
				GetRankingCommand.RankingEntry entry = default(GetRankingCommand.RankingEntry);
				bool parsed = entry.Parse(entryText);
				if (!parsed)
				{
					return false;
				}
				this.Ghosts.Add(entry);
			}
			return true;
		}

		/// <summary>
		/// The mode is always sent as an int. _invalid, NOGHOST, NEXT and BEST stop here, since all
		/// are at most BEST.
		/// </summary>
		private void AddModeParameters(GameServer.GetGhostCommand.GhostModes mode, string parameter)
		{
			this.AddParameter("mode", (int)mode);
			if (mode <= GameServer.GetGhostCommand.GhostModes.BEST)
			{
				return;
			}
			if (mode != GameServer.GetGhostCommand.GhostModes.TIME)
			{
				this.AddParameter("parameter", parameter);
				return;
			}
			int milliseconds = 0;
			if (string.IsNullOrEmpty(parameter))
			{
				global::b.AppLog.Error("CommandGetGhost: empty time string", null);
			}
			else
			{
				try
				{
					// Parses minutes[:seconds[.fraction]] into milliseconds. Example: "1:23.45"
					// gives 1*60000 + 23*1000 + 450 = 83450. Plain "2" gives 120000.
					int separatorIndex = parameter.IndexOf(':');
					string part = separatorIndex >= 0 ? parameter.Substring(0, separatorIndex) : parameter;
					milliseconds = System.Convert.ToInt32(part) * 60 * 1000;
					if (separatorIndex >= 0)
					{
						parameter = parameter.Substring(separatorIndex + 1);
						separatorIndex = parameter.IndexOf('.');
						part = separatorIndex >= 0 ? parameter.Substring(0, separatorIndex) : parameter;
						milliseconds += System.Convert.ToInt32(part) * 1000;
						if (separatorIndex >= 0)
						{
							parameter = parameter.Substring(separatorIndex + 1);
							// Padding turns "45" into "450" and "5" into "500". Longer fractions
							// are not cut, so "1234" adds 1234 ms.
							milliseconds += System.Convert.ToInt32(parameter.PadRight(3, '0'));
						}
					}
				}
				catch (System.FormatException)
				{
					// A FormatException logs the remainder of the string left at that point and
					// sends whatever milliseconds were added before it. Other exceptions, such as
					// overflow, are not caught.
					global::b.AppLog.Error("CommandGetGhost: invalid time string: " + parameter, null);
				}
			}
			this.AddParameter("parameter", milliseconds);
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	public class GetRankingCommand : Network.Command
	{
		public System.Collections.Generic.List<GetRankingCommand.RankingEntry> TopEntries = new System.Collections.Generic.List<GetRankingCommand.RankingEntry>();

		public System.Collections.Generic.List<GetRankingCommand.RankingEntry> ExtraEntries = new System.Collections.Generic.List<GetRankingCommand.RankingEntry>();

		public GetRankingCommand(State state, int track, int weather, int maxQuantity) : base(state, "getranking")
		{
			this.AddParameter("track", track);
			this.AddParameter("weather", weather);
			this.AddParameter("maxquantity", maxQuantity);
		}

		public GetRankingCommand(State state, int tournamentId, int maxQuantity) : base(state, "getranking")
		{
			this.AddParameter("tournamentid", tournamentId);
			this.AddParameter("maxquantity", maxQuantity);
		}

		/// <summary>
		/// Clears both lists, then fills TopEntries from field 0 and, if a second field exists,
		/// ExtraEntries from field 1. Any unparsable entry returns false with the lists partly
		/// filled.
		/// </summary>
		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			int fieldCount = this.GetFieldCount();
			if (fieldCount <= 0)
			{
				return false;
			}
			this.TopEntries.Clear();
			this.ExtraEntries.Clear();
			string entriesText;
			this.GetPositional(0, out entriesText);
			global::b.ListReader reader = new global::b.ListReader(ref entriesText);
			for (; reader.HasNext(); )
			{
				string entryText = reader.Next();
				GetRankingCommand.RankingEntry entry = default(GetRankingCommand.RankingEntry);
				bool parsed = entry.Parse(entryText);
				if (!parsed)
				{
					return false;
				}
				this.TopEntries.Add(entry);
			}
			if (fieldCount <= 1)
			{
				return true;
			}
			this.GetPositional(1, out entriesText);
			reader = new global::b.ListReader(ref entriesText);
			for (; reader.HasNext(); )
			{
				string extraText = reader.Next();
				GetRankingCommand.RankingEntry extraEntry = default(GetRankingCommand.RankingEntry);
				bool extraParsed = extraEntry.Parse(extraText);
				if (!extraParsed)
				{
					return false;
				}
				this.ExtraEntries.Add(extraEntry);
			}
			return true;
		}

		public struct RankingEntry
		{
			public int Rank;

			public string Tag;

			public int Points;

			public string Avatar;

			public int Wins;

			public string Name;

			public float Score;

			public int Id;

			public int Level;

			/// <summary>
			/// Reads comma-separated id, name, level, score, tag, with optional points and wins
			/// together and then avatar. Example: "(7,abc,3,12.5,t)" yields Id 7, Level 3 and Score
			/// 12.5. With six parts, Points and Wins stay unset because both need at least seven.
			/// </summary>
			public bool Parse(string text)
			{
				if (text.Length >= 2 && text[0] == '(')
				{
					// When the text opens with '(', the first and last characters are dropped
					// without checking the last one.
					text = text.Substring(1, text.Length - 2);
				}
				string[] parts = text.Split(new char[]{ ',' });
				if (parts.Length < 5)
				{
					return false;
				}
				// Convert.ToInt32 throws FormatException on non-numeric parts, and Parse does not
				// catch it.
				this.Id = System.Convert.ToInt32(parts[0]);
				this.Name = parts[1];
				this.Level = System.Convert.ToInt32(parts[2]);
				// The score is parsed with the invariant culture, so a '.' decimal point works in
				// any locale.
				this.Score = (float) (System.Convert.ToDouble(parts[3], System.Globalization.CultureInfo.InvariantCulture));
				this.Tag = parts[4];
				if (parts.Length >= 7)
				{
					this.Points = System.Convert.ToInt32(parts[5]);
					this.Wins = System.Convert.ToInt32(parts[6]);
				}
				if (parts.Length >= 8)
				{
					this.Avatar = parts[7];
				}
				return true;
			}
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	public class GetMultiGhostsCommand : Network.Command
	{
		public GetRankingCommand.RankingEntry Entry;

		public System.Collections.Generic.List<GetMultiGhostsCommand.GhostSlot> Ghosts = new System.Collections.Generic.List<GetMultiGhostsCommand.GhostSlot>();

		public GetMultiGhostsCommand(State state, int trackId, int weatherId, int highRange, int lowRange, int ghostCount) : base(state, "getmultighosts")
		{
			this.AddParameter("trackid", trackId);
			this.AddParameter("weatherid", weatherId);
			this.AddParameter("highrange", highRange);
			this.AddParameter("lowrange", lowRange);
			this.AddParameter("numghosts", ghostCount);
		}

		public GetMultiGhostsCommand(State state, int tournamentId, bool isPrivate, int highRange, int lowRange, int ghostCount) : base(state, "getmultighosts")
		{
			this.AddParameter(!isPrivate ? "tournamentid" : "privatetournamentid", tournamentId);
			this.AddParameter("highrange", highRange);
			this.AddParameter("lowrange", lowRange);
			this.AddParameter("numghosts", ghostCount);
		}

		/// <summary>
		/// Field 0 is a single ranking entry stored in Entry. Field 1 is a list of ghost slots,
		/// each itself a list of label, code and ranking entry. Any entry that fails to parse
		/// returns false.
		/// </summary>
		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			int fieldCount = this.GetFieldCount();
			if (fieldCount <= 1)
			{
				return false;
			}
			string entryText;
			this.GetPositional(0, out entryText);
			GetRankingCommand.RankingEntry entry = default(GetRankingCommand.RankingEntry);
			bool parsed = entry.Parse(entryText);
			if (!parsed)
			{
				return false;
			}
			this.Entry = entry;
			string ghostsText;
			this.GetPositional(1, out ghostsText);
			global::b.ListReader ghostReader = new global::b.ListReader(ref ghostsText);
			for (; ghostReader.HasNext(); )
			{
				string ghostText = ghostReader.Next();
				GetMultiGhostsCommand.GhostSlot slot = default(GetMultiGhostsCommand.GhostSlot);
				global::b.ListReader slotReader = new global::b.ListReader(ref ghostText);
				slot.Label = slotReader.Next();
				slot.Code = slotReader.Next();
				string slotEntryText = slotReader.Next();
				GetRankingCommand.RankingEntry slotEntry = default(GetRankingCommand.RankingEntry);
				parsed = slotEntry.Parse(slotEntryText);
				if (!parsed)
				{
					return false;
				}
				slot.Entry = slotEntry;
				this.Ghosts.Add(slot);
			}
			return true;
		}

		public struct GhostSlot
		{
			public string Label;

			public string Code;

			public GetRankingCommand.RankingEntry Entry;
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// Holds a single Property value in Kind.
	/// </summary>
	public class PropertyReference
	{
		public Property Kind;

		public PropertyReference()
		{
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;
	using System.Text;
	using System.Text.RegularExpressions;

	public class GetPropertiesCommand : Network.Command
	{
		public System.Collections.Generic.Dictionary<Property, string> Properties = new System.Collections.Generic.Dictionary<Property, string>();

		/// <summary>
		/// This constructor adds no name parameter. The other one sends the enum name in lower
		/// case.
		/// </summary>
		public GetPropertiesCommand() : base(null, "getproperty")
		{
		}

		public GetPropertiesCommand(Property property) : base(null, "getproperty")
		{
			this.AddParameter("name", property.ToString().ToLower());
		}

		public override bool ReadResponse()
		{
			// Cleared before the error check, so a failed request leaves Properties empty.
			this.Properties.Clear();
			if (this.HasError())
			{
				return false;
			}
			int index = 0;
			for (; index < this.GetFieldCount(); index++)
			{
				string field;
				this.GetPositional(index, out field);
				if (string.IsNullOrEmpty(field))
				{
					continue;
				}
				Property property = Property.APPEARANCE;
				// Each field must contain "(name,value)". Fields with an empty value or the
				// literal value null are skipped, as are names that do not parse as a Property.
				Match match = Regex.Match(field, @"\((\w+),([^\)]+)\)");
				if (!match.Success || string.IsNullOrEmpty(match.Groups[1].Value) || string.IsNullOrEmpty(match.Groups[2].Value) || match.Groups[2].Value == "null")
				{
					continue;
				}
				if (!global::b.AppLog.ParseEnum<Property>(match.Groups[1].Value, ref property, true))
				{
					continue;
				}
				try
				{
					// The value is base64 of UTF-8 text. A later field with the same property
					// overwrites an earlier one, and bad base64 is logged and skipped without
					// failing the whole response.
					this.Properties[property] = Encoding.UTF8.GetString(Convert.FromBase64String(match.Groups[2].Value));
				}
				catch (Exception)
				{
					global::b.AppLog.Error(property + ": got invalid property from the server", null);
				}
			}
			return true;
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;
	using System.Text.RegularExpressions;
	using System.Linq;

	public class GetRankInfoCommand : Network.Command
	{
		public Dictionary<int, RankInfo> RankInfos = new Dictionary<int, RankInfo>();

		public GetRankInfoCommand(State state) : base(state, "getrankinfo")
		{
		}

		/// <summary>
		/// Extracts every five-part tuple of word characters from field 0 and maps each one to a
		/// RankInfo keyed by its Id. Text outside matching tuples is ignored.
		/// </summary>
		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			string response;
			this.TryGetField("0", out response);
			IEnumerable<Match> matches = Enumerable.Cast<Match>(Regex.Matches(response, @"\(([\w]*),([\w]*),([\w]*),([\w]*),([\w]*)\)"));
			foreach (GroupCollection groups in matches.Select(delegate(Match match)
			{
				return match.Groups;
			}))
			{
				GameServer.RankInfo rankInfo = new GameServer.RankInfo();
				rankInfo.Id = global::b.AppLog.ParseInt(groups[1].Value, -1, 10);
				// The parsed rank is stored plus one, so 0 becomes 1. IsOpen and IsFeatured are
				// true only for the value 1.
				rankInfo.Rank = global::b.AppLog.ParseInt(groups[2].Value, -1, 10) + 1;
				rankInfo.Tier = global::b.AppLog.ParseInt(groups[3].Value, -1, 10);
				rankInfo.IsOpen = global::b.AppLog.ParseInt(groups[4].Value, -1, 10) == 1;
				rankInfo.IsFeatured = global::b.AppLog.ParseInt(groups[5].Value, -1, 10) == 1;
				// Dictionary.Add throws ArgumentException on a duplicate Id, including when
				// repeated ReadResponse calls add the same ids, since RankInfos is never cleared
				// here.
				this.RankInfos.Add(rankInfo.Id, rankInfo);
			}
			return true;
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// Plain record filled by GetRankInfoCommand.ReadResponse, one per tuple in the response.
	/// </summary>
	public class RankInfo
	{
		public int Id;

		public int Rank;

		public bool IsFeatured;

		public int Tier;

		public bool IsOpen;

		public RankInfo()
		{
		}
	}
}

namespace GameServer
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	public class GetRegisterDataCommand : Network.Command
	{
		public string Language = string.Empty;

		public string Name = string.Empty;

		public string Code = string.Empty;

		public string Email = string.Empty;

		public string City = string.Empty;

		public string Country = string.Empty;

		public string Address = string.Empty;

		public string Phone = string.Empty;

		public string Consent = string.Empty;

		public string PostalCode = string.Empty;

		public string Newsletter = string.Empty;

		public string Gender = string.Empty;

		public System.DateTime RegisterDate;

		public bool IsReturning;

		public GetRegisterDataCommand(State state) : base(state, "getregisterdata")
		{
		}

		/// <summary>
		/// Maps fields "0" to "13" onto the public members. Because out arguments must always be
		/// assigned, the string.Empty initializers are replaced by whatever TryGetField yields.
		/// </summary>
		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.TryGetField("0", out this.Code);
			string returningText;
			this.TryGetField("1", out returningText);
			this.TryGetField("2", out this.Email);
			this.TryGetField("3", out this.Country);
			this.TryGetField("4", out this.Language);
			this.TryGetField("5", out this.Name);
			this.TryGetField("6", out this.Gender);
			this.TryGetField("7", out this.Address);
			this.TryGetField("8", out this.City);
			string dateText;
			this.TryGetField("9", out dateText);
			this.TryGetField("10", out this.Phone);
			this.TryGetField("11", out this.PostalCode);
			this.TryGetField("12", out this.Newsletter);
			this.TryGetField("13", out this.Consent);
			// True for any field "1" text other than exactly "0".
			this.IsReturning = returningText != "0";
			// Expects a date such as 2000-01-31 in yyyy-MM-dd form. If parsing fails,
			// TryParseExact sets RegisterDate to DateTime.MinValue, and the method still returns
			// true.
			System.DateTime.TryParseExact(dateText, "yyyy-MM-dd", new System.Globalization.CultureInfo("de-DE"), System.Globalization.DateTimeStyles.None, out this.RegisterDate);
			return true;
		}
	}
}
