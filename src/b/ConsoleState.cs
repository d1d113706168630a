using System;
using System.Collections.Generic;
using System.Xml;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace b
{
  /// <summary>
  /// The root of a layout shown by a state: lays itself out for the screen and draws its controls.
  /// </summary>
  public class ConsoleState : Control
  {
    public List<Control> overlays = new List<Control>();

    /// <summary>Called after each layout.</summary>
    public Action OnLayoutChanged;

    private int mLayoutWidth, mLayoutHeight;

    protected ConsoleState(XmlNode node) : base(node)
    {
    }

    protected ConsoleState(ConsoleState other) : base(other)
    {
    }

    /// <summary>Lays the layout out for the screen.</summary>
    public void Refresh()
    {
      // The size laid out for is what NeedsLayout and Paint compare with the screen.
      mLayoutWidth = UnityEngine.Screen.width;
      mLayoutHeight = UnityEngine.Screen.height;
      LayoutContent(mLayoutWidth, mLayoutHeight);
      Resize(mLayoutWidth, mLayoutHeight);
      // This runs on every Refresh, including the ones Paint starts after a resize.
      if (OnLayoutChanged != null)
        OnLayoutChanged();
    }

    /// <summary>Whether the layout waits for the next paint to be laid out.</summary>
    public bool NeedsLayout()
    {
      return mLayoutWidth != UnityEngine.Screen.width || mLayoutHeight != UnityEngine.Screen.height;
    }

    /// <summary>Draws the layout, laid out again when the screen size changed.</summary>
    public void Paint()
    {
      // A resize is picked up here, so the next draw is laid out for the new size.
      if (mLayoutWidth != UnityEngine.Screen.width || mLayoutHeight != UnityEngine.Screen.height)
        Refresh();
      DrawTree();
    }
  }
}
