/*
 * A TreeView that turns on native double buffering when its handle is created and draws every node
 * itself. A node with children gets an opened or closed image, and the text follows on a highlight
 * or window-coloured background. The indent per level is computed from the first drawn node and is
 * also written to the control's Indent property.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace BrowserControlLib
{
  public class CustomTreeview : TreeView
  {
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Indent per level in pixels. It stays null until the first node with non-empty bounds is
    /// drawn and does not change after that.
    /// </summary>
    private float? m_nodeIndent = null;

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wp, IntPtr lp);

    const Int32 TVM_SETEXTENDEDSTYLE = 0x1100 + 44;
    const Int32 TVM_GETEXTENDEDSTYLE = TVM_SETEXTENDEDSTYLE + 1;

    const Int32 TVS_EX_DOUBLEBUFFER = 0x0004;

    public CustomTreeview()
    {
      InitializeComponent();
      applyOwnerDraw();
    }

    public CustomTreeview(System.ComponentModel.IContainer container)
    {
      ///
      /// Required for Windows.Forms Class Composition Designer support
      ///
      container.Add(this);

      InitializeComponent();
      applyOwnerDraw();
    }

    protected override void OnHandleCreated(EventArgs e)
    {
      // Reads the current extended style and adds the double-buffer bit, so the other extended
      // style bits are kept when it is written back.
      Int32 exStyle = (Int32)SendMessage(this.Handle, TVM_GETEXTENDEDSTYLE, IntPtr.Zero, IntPtr.Zero);
      exStyle |= TVS_EX_DOUBLEBUFFER;
      SendMessage(this.Handle, TVM_SETEXTENDEDSTYLE, (IntPtr)TVS_EX_DOUBLEBUFFER, (IntPtr)exStyle);
      base.OnHandleCreated(e);
    }

    private void applyOwnerDraw()
    {
      this.DrawMode = TreeViewDrawMode.OwnerDrawAll;

      this.DrawNode += this.drawNode;
    }

    private void drawNode(object sender, DrawTreeNodeEventArgs eArgs)
    {
      Graphics g = eArgs.Graphics;
      TreeNode node = eArgs.Node;

      Rectangle bnds = eArgs.Bounds;

      // For empty bounds the system does the drawing instead.
      if (bnds.IsEmpty) {
        eArgs.DrawDefault = true;
        return;
      }

      // The image size is 80% of the row height, capped at the TreeItemOpened height. For example,
      // a 20 px row gives 16, and if the image is 12 px tall, 12 is used. The first indent then
      // becomes that value plus 4.
      float imgHeight = bnds.Height * 0.8f;
      #region Bug Fix PLM00138501
      float newImgHeight = imgHeight;
      #endregion

      #region Bug Fix PLM00138501
      if (newImgHeight > Properties.images.TreeItemOpened.Size.Height)
        imgHeight = Properties.images.TreeItemOpened.Size.Height;
      #endregion

      PointF drawLocation = new PointF(bnds.X, bnds.Y);

      if (!m_nodeIndent.HasValue) {
        m_nodeIndent = imgHeight + 4;
        this.Indent = (int)m_nodeIndent.Value;
      }

      // For example, a node at Level 2 with an indent of 20 starts at bounds.X + 40.
      drawLocation.X += m_nodeIndent.Value * node.Level;
      if (node.Nodes.Count > 0) {
        Bitmap img;
        if (node.IsExpanded)
          img = Properties.images.TreeItemOpened;
        else
          img = Properties.images.TreeItemClosed;

        RectangleF imgRect = new RectangleF(drawLocation.X, drawLocation.Y, imgHeight, imgHeight);
        g.DrawImage(img, imgRect);
      }

      Font font = node.NodeFont;
      if (font == null) font = this.Font;

      // The text always moves one image width plus 4 past the indent, even for leaf nodes, so leaf
      // text lines up with the text of siblings that have children.
      drawLocation.X += (imgHeight + 4);
      SizeF textSize = g.MeasureString(node.Text, font);

      RectangleF textBnds = new RectangleF(drawLocation, textSize);
      // Only the measured text rectangle is filled, not the whole row, so the selection highlight
      // covers just the label.
      Brush pbrush = new SolidBrush(node.IsSelected ? SystemColors.HighlightText : SystemColors.WindowText);
      Brush vacbrush = new SolidBrush(node.IsSelected ? SystemColors.Highlight : SystemColors.Window);

      g.FillRectangle(vacbrush, textBnds);
      eArgs.Graphics.DrawString(node.Text, font, pbrush, textBnds);
      pbrush.Dispose();
      vacbrush.Dispose();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }


    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }

  }
}
