using System;
using System.Collections.Generic;
using System.Linq;
using App.AssetBundles;
using UnityEngine;

/// <summary>
/// A node of the application's state tree: opened under a parent, closed with its children.
/// The first node that starts with no parent is the root.
/// </summary>
public class ControlNode : MonoBehaviour
{
  /// <summary>
  /// Set by the first node that starts without a parent.
  /// </summary>
  public static ControlNode root;

  private readonly List<ControlNode> mChildren = new List<ControlNode>();
  private ControlNode mParent;
  private bool mOpen;
  private bool mPersistent;

  /// <summary>Sends the event to every open node, depth first, until one consumes it.</summary>
  public static void BroadcastEvent(object evt, bool toAllStates)
  {
    // toAllStates is not read. Delivery always stops at the first node that consumes the event.
    bool consumed = false;
    if (root != null)
      root.Deliver(evt, ref consumed);
  }

  private void Deliver(object evt, ref bool consumed)
  {
    // A node handles the event before its children. The child list is copied so that handlers may
    // open or close nodes during delivery.
    var state = this as State;
    if (state != null)
      state.OnEvent(evt, ref consumed);
    foreach (var child in mChildren.ToList())
      if (!consumed)
        child.Deliver(evt, ref consumed);
  }

  private void Start()
  {
    // A later node without a parent stays closed until it is added as a child.
    if (root == null && mParent == null)
    {
      root = this;
      Open(null);
    }
  }

  /// <summary>The root closes every node when the application ends.</summary>
  private void OnApplicationQuit()
  {
    if (this == root)
      Close();
  }

  public bool IsOpen() { return mOpen; }

  /// <summary>A persistent node stays open when loading is cancelled.</summary>
  public bool IsPersistent() { return mPersistent; }
  public void SetPersistent(bool persistent) { mPersistent = persistent; }

  public ControlNode GetParent() { return mParent; }

  public IEnumerable<ControlNode> GetChildren() { return mChildren.ToList(); }
  /// <summary>
  /// Returns null past the end. A negative index throws.
  /// </summary>
  public ControlNode GetChild(int index) { return index < mChildren.Count ? mChildren[index] : null; }
  public bool HasChild(Predicate<ControlNode> match) { return mChildren.Any(n => match(n)); }
  public ControlNode FindChild(Predicate<ControlNode> match) { return mChildren.FirstOrDefault(n => match(n)); }

  /// <summary>Closes the node if it is a child of this one.</summary>
  public void CloseChild(ControlNode child)
  {
    if (mChildren.Contains(child))
      child.Close();
  }

  public void ForEachChild(Action<ControlNode> action)
  {
    foreach (var child in mChildren.ToList())
      action(child);
  }

  /// <summary>Opens the node as the last child of this one; an open node is moved here.</summary>
  public virtual void AddChild(ControlNode child)
  {
    // Closing first detaches the child and its subtree from the old parent, so a node never sits
    // in two child lists.
    if (child.mOpen)
      child.Close();
    child.Open(this);
  }

  public T AddChild<T>() where T : State
  {
    T child = State.GetState<T>();
    AddChild(child);
    return child;
  }

  private void Open(ControlNode parent)
  {
    mParent = parent;
    if (parent != null)
      parent.mChildren.Add(this);
    mOpen = true;
    enabled = true;
    OnOpen();
  }

  protected virtual void OnOpen()
  {
  }

  protected virtual void OnClose()
  {
  }

  /// <summary>Closes the children, then this node, and tells the parent and each state above it.</summary>
  public void Close()
  {
    // Closing an already closed node does nothing.
    if (!mOpen)
      return;
    // Children close before this node, and each close removes the child from mChildren.
    CloseChildren();
    mOpen = false;
    OnClose();
    enabled = false;
    ControlNode parent = mParent;
    if (parent != null)
      parent.mChildren.Remove(this);
    mParent = null;
    // Every state above the node hears of the close, not only the direct parent. The parent link
    // is cleared first, so the handlers see the node already detached.
    for (ControlNode node = parent; node != null; node = node.mParent)
      if (node is State)
        ((State)node).OnChildClosed(this);
  }

  public void CloseChildren()
  {
    foreach (var child in mChildren.ToList())
      child.Close();
  }

  /// <summary>Where the loading of bundles and post-load actions stands.</summary>
  public LoadingPhase GetLoadingPhase()
  {
    int totalDownloaded, totalToBeDownloaded, downloaded, downloading;
    State.GetState<AssetBundleManager>().GetLoadingStatistics(out totalDownloaded, out totalToBeDownloaded, out downloaded, out downloading);
    // The phase is BUNDLES while the download totals fall short. After that it is POSTACTIONS
    // until downloaded reaches downloading.
    if (totalDownloaded < totalToBeDownloaded)
      return LoadingPhase.BUNDLES;
    return downloaded < downloading ? LoadingPhase.POSTACTIONS : LoadingPhase.FINISHED;
  }

  /// <summary>Cancels the loading: tells every state.</summary>
  public void BroadcastCancel()
  {
    BroadcastEvent(new b.LoadingCancelledEvent(), true);
  }
}
