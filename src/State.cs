using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.AssetBundles;
using Magic.Gui.Unity.Controls;
using UnityEngine;

/// <summary>
/// A screen or service of the game: one instance per type (GetState), opened and closed in the
/// state tree, with its GUI (a layout whose controls fill the state's public fields of the same
/// name) and the back key.
/// </summary>
public class State : ControlNode
{
  private static readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>();
  private static readonly Dictionary<Type, State> instances = new Dictionary<Type, State>();

  public static bool freezeContext;

  private global::b.ConsoleState mGui;
  private bool mLateEnablePending;
  private bool mBusy;
  private bool mRunning = true;
  private int mBackFrame = -1;

  public bool IsModal;
  public bool UpdateCommadQueueState;
  public State LastState;

  /// <summary>Makes GetState of TState give an instance of TImplementation.</summary>
  public static void Register<TState, TImplementation>() where TImplementation : TState where TState : State
  {
    implementations[typeof(TState)] = typeof(TImplementation);
  }

  /// <summary>The one instance of the state type (or of the type registered for it), made on first use.</summary>
  public static T GetState<T>() where T : State
  {
    Type type = typeof(T);
    Type implementation;
    // Follows registrations in a chain, so with A registered to B and B to C, GetState<A> gives
    // the C instance.
    while (implementations.TryGetValue(type, out implementation))
      type = implementation;
    State state;
    // A destroyed Unity object tests false here, so a destroyed instance is replaced rather than
    // returned.
    if (!instances.TryGetValue(type, out state) || !state)
    {
      // A live instance of a subclass (for example one placed in a scene) is reused before a new
      // object is made.
      state = instances.Values.FirstOrDefault(s => s && type.IsInstanceOfType(s));
      if (state == null)
      {
        state = (State)new GameObject(type.Name).AddComponent(type);
        // A new state starts disabled, so its Update and LateUpdate do not run until it is
        // enabled.
        state.enabled = false;
      }
      instances[type] = state;
    }
    return (T)state;
  }

  public virtual void Awake()
  {
    // A state made any other way, such as loaded with a scene, becomes the instance GetState
    // returns for its type.
    instances[GetType()] = this;
  }

  // lifecycle

  protected override void OnOpen()
  {
    OnEnable2();
    // OnLateEnable follows in a later LateUpdate, and only while the state is still open.
    mLateEnablePending = true;
  }

  protected override void OnClose()
  {
    OnDisable2();
    // Reset on close, so a reopened state starts with no GUI, not modal, not busy and with no
    // previous state.
    mGui = null;
    mBusy = false;
    IsModal = false;
    LastState = null;
  }

  public virtual void OnEnable2()
  {
  }

  public virtual void OnDisable2()
  {
  }

  protected virtual void OnLateEnable()
  {
  }

  public virtual void OnUpdate2()
  {
  }

  /// <summary>Per-frame hook, before OnUpdate2.</summary>
  public virtual void OnPreUpdate()
  {
  }

  /// <summary>GUI hook, after the state's layout is drawn.</summary>
  public virtual void OnDrawGui()
  {
  }

  /// <summary>A state that does not run skips its per-frame hooks.</summary>
  public void SetRunning(bool running)
  {
    mRunning = running;
  }

  /// <summary>The animation that brings the state's screen in.</summary>
  public Animation GetTransition()
  {
    return GetComponent<Animation>() ?? gameObject.AddComponent<Animation>();
  }

  public virtual void UpdateLoadingPhase()
  {
  }

  public virtual void OnEvent(object evt, ref bool consumed)
  {
  }

  /// <summary>Posts the event to this state.</summary>
  public void PostEvent(object evt, bool broadcast)
  {
    bool consumed = false;
    OnEvent(evt, ref consumed);
  }

  public virtual void OnCommandCompleted(object command)
  {
  }

  /// <summary>Told of every state closed below this one.</summary>
  public virtual void OnChildClosed(ControlNode node)
  {
  }

  public virtual void OnBackPressed(ref bool consumed)
  {
  }

  protected virtual void OpenSubMenu(string message)
  {
  }

  /// <summary>Per-frame hook of a form: checks its inputs.</summary>
  public virtual void ValidateInputs()
  {
  }

  private void Update()
  {
    // Only the root drives the coroutines, and it does so even while it is not running.
    if (this == root)
      CoroutineRunner.Update();
    if (!mRunning)
      return;
    OnPreUpdate();
    OnUpdate2();
    UpdateLoadingPhase();
    ValidateInputs();
  }

  private void LateUpdate()
  {
    if (mLateEnablePending && IsOpen())
    {
      mLateEnablePending = false;
      OnLateEnable();
    }
    if (this == root && RootNode.delegateOnLateUpdate != null)
    {
      Action action = RootNode.delegateOnLateUpdate;
      // Cleared before the call, so a delegate set during the action is kept for the next
      // LateUpdate instead of being wiped.
      RootNode.delegateOnLateUpdate = null;
      action();
    }
  }

  // navigation

  /// <summary>Replaces this state by the next one under the same parent.</summary>
  public void ChangeState(State next)
  {
    // The parent is read before closing; the next state goes where this one was.
    ControlNode parent = GetParent();
    Close();
    // Set after Close because OnClose clears LastState; the next state's own close clears it
    // again.
    next.LastState = this;
    parent.AddChild(next);
  }

  public void ChangeState<T>() where T : State
  {
    ChangeState(GetState<T>());
  }

  // GUI

  /// <summary>Shows the layout and fills the state's public control fields from it by id.</summary>
  public void SetGui(Control gui)
  {
    mGui = gui as global::b.ConsoleState;
    if (mGui == null)
      return;
    MagicPlatform platform = global::b.AppLog.GetPlatform();
    foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
    {
      if (!typeof(Control).IsAssignableFrom(field.FieldType))
        continue;
      var platforms = (PlatformAttribute)Attribute.GetCustomAttribute(field, typeof(PlatformAttribute));
      // A field whose PlatformAttribute lists the current platform gets null, even when the layout
      // has that control.
      Control control = platforms != null && platforms.Platforms.Contains(platform) ? null : mGui.GetControlById<Control>(field.Name);
      // A missing control, or one of another type, leaves the field null instead of throwing.
      field.SetValue(this, field.FieldType.IsInstanceOfType(control) ? control : null);
    }
    // Texts are localized before Refresh lays the layout out.
    mGui.ApplyLocalization(false);
    mGui.Refresh();
  }

  public global::b.ConsoleState GetGui() { return mGui; }
  public Magic.Gui.Unity.Controls.Canvas ContentCanvas() { return mGui as Magic.Gui.Unity.Controls.Canvas; }

  /// <summary>A busy state takes no input and blocks the GUI below it, as a modal one does.</summary>
  public void SetBusy(bool busy) { mBusy = busy; }
  /// <summary>Ends the modal state: closes it.</summary>
  public void ReleaseModal()
  {
    IsModal = false;
    Close();
  }

  public void SendEvent(string name, object data)
  {
    BroadcastEvent(data, true);
  }

  public void LoadLevel(string level, bool additive)
  {
    if (additive)
      Application.LoadLevelAdditive(level);
    else
      Application.LoadLevel(level);
  }

  /// <summary>The root draws the open states' layouts in tree order (those below a modal or busy state
  /// disabled), runs the clicks they took, then gives the back key to the topmost state.</summary>
  private void OnGUI()
  {
    if (this != root)
      return;
    var open = new List<State>();
    Collect(this, open);
    // The index is -1 when no state blocks, and then every state is enabled. With [A, B modal, C],
    // only B and C take input.
    int blocking = open.FindLastIndex(s => s.IsModal || s.mBusy);
    for (int i = 0; i < open.Count; i++)
    {
      // A busy state is drawn disabled as well.
      GUI.enabled = i >= blocking && !open[i].mBusy;
      if (open[i].mGui != null)
        open[i].mGui.Paint();
      open[i].OnDrawGui();
    }
    GUI.enabled = true;
    Action actions = RootNode.actions;
    // Cleared before running, so actions queued by these actions run in the next OnGUI.
    RootNode.actions = null;
    if (actions != null)
      actions();
    // OnGUI runs several times a frame; the frame check makes one key press reach the states once.
    if (Input.GetKeyDown(KeyCode.Escape) && mBackFrame != Time.frameCount)
    {
      mBackFrame = Time.frameCount;
      bool consumed = false;
      // The back key goes from the last open state up through its parents until one consumes it.
      for (ControlNode node = open.Last(s => s.IsOpen()); node != null && !consumed; node = node.GetParent())
        if (node is State)
          ((State)node).OnBackPressed(ref consumed);
    }
  }

  private static void Collect(ControlNode node, List<State> open)
  {
    if (node is State)
      open.Add((State)node);
    // Parents come before their children, so later states in the list are drawn on top.
    node.ForEachChild(child => Collect(child, open));
  }
}
