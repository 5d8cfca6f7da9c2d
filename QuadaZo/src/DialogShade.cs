/*
 * Dark, half-transparent borderless overlay that covers an owner form's client area in screen
 * coordinates and appears without taking focus.
 */
using System.Drawing;
using System.Windows.Forms;
namespace QuadaZo {
 internal sealed class DialogShade:Form {
  protected override bool ShowWithoutActivation{get{return true;}}
  public DialogShade(Form owner){FormBorderStyle=FormBorderStyle.None;ShowInTaskbar=false;StartPosition=FormStartPosition.Manual;Bounds=owner.RectangleToScreen(owner.ClientRectangle);BackColor=Color.Black;Opacity=.48;}
 }
}
