/*
 * Places one row of a Grid and checks its items as they are added. AddChild links each GridItem to
 * the item added before it, and makes its width settings match the item in the same column of the
 * previous row. It also forces every item to span the full row height. Layout stacks the row below
 * the previous one. It sizes the height from the grid's totals, the same way GridItem sizes its
 * width.
 */
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using b;

namespace Magic.Gui.Unity.Controls
{
    public class GridRow : Control
    {
        /// <summary>
        /// Set by Grid.AddChild to the row added before this one, or null for the first row; a copy
        /// starts unlinked.
        /// </summary>
        public GridRow PreviousRow;

        private GridRow(XmlNode node)
            : base(node)
        {
        }
        public GridRow(GridRow orig)
            : base(orig)
        {
            PreviousRow = null;
        }

        public override void AddChild(Control c)
        {
            GridItem gridItem = c as GridItem;
            if (gridItem != null)
            {
                gridItem.PreviousItem = controls.Count <= 0 ? null : controls[controls.Count - 1] as GridItem;
                base.AddChild(gridItem);
                // The index controls.Count - 1 is the new item's column; the count check makes
                // sure the previous row has an item in that column before it is read.
                if (PreviousRow != null && PreviousRow.controls.Count >= controls.Count)
                {
                    Control control = PreviousRow.controls[controls.Count - 1];
                    // When they differ, the previous row's settings win, which keeps all items in
                    // a column the same width and lets Grid.Layout sum widths from the first row
                    // alone.
                    if (control != null && (gridItem.fixedWidth != control.fixedWidth || gridItem.widthPercent != control.widthPercent))
                    {
                        AppLog.Warning(string.Format("GridItems in the same column need to have the same width ('{0}' and '{1}')", control.id, gridItem.id));
                        gridItem.fixedWidth = control.fixedWidth;
                        gridItem.widthPercent = control.widthPercent;
                    }
                }
                // Items must fill their row: any height that is not a 100 percent value is
                // replaced with 100 percent after a warning.
                if (!gridItem.fixedHeight || gridItem.heightPercent != 100)
                {
                    AppLog.Warning(LogCat.GUI, string.Format("GridItem-height has to be 100% ('{0}')", gridItem.id));
                    gridItem.fixedHeight = true;
                    gridItem.heightPercent = 100;
                }
            }
            else
                AppLog.Warning(LogCat.GUI, string.Format("'{0}' needs to be a GridItem to be able to be added to a GridRow ('{1}')", c.id, id));
        }

        protected override void Layout(float width, float height)
        {
            var grid = parent as Grid;
            if (grid == null)
            {
                AppLog.Warning(LogCat.GUI, "GridRow needs a Grid as parent ('" + id + "')");
                return;
            }
            rect.x = grid.rect.x;
            // Depends on the previous row's rect from the current pass, so rows must be laid out
            // in order.
            rect.y = PreviousRow != null ? PreviousRow.rect.y + PreviousRow.rect.height + grid.VerticalGap : grid.rect.y;
            
            if (widthPercent.HasValue && heightPercent.HasValue)
            {
                rect.width = !fixedWidth ? widthPercent.Value : grid.rect.width * widthPercent.Value / 100;

                // Example: grid height 300, three rows, vertical gap 10, one row 60 px and two
                // rows at 50%. FixedHeightTotal is 80 and remainingHeight 220, while
                // variableHeight*100/100 is 280 > 220, so each percent row gets 50*220/100 = 110.
                if (fixedHeight)
                {
                    var remainingHeight = grid.rect.height - grid.FixedHeightTotal;
	            
                    var variableHeight = grid.rect.height - (grid.controls.Count - 1)*grid.VerticalGap;
                    rect.height = variableHeight*grid.PercentHeightTotal/100 > remainingHeight
                                     ? heightPercent.Value*remainingHeight/grid.PercentHeightTotal
                                     : variableHeight*heightPercent.Value/100;
                }
                else
                    rect.height = heightPercent.Value;
            }
            else
	    {
	        AppLog.Warning(LogCat.GUI, "GridRow: width and height attributes have to be set for '" + id + "'");
	    }
        }

        public static Control Create(XmlNode node)
        {
            return node == null || node.Name != "mx:GridRow" ? null : new GridRow(node);
        }
    }
}
