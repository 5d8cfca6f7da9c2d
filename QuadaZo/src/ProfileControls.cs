/*
 * Custom-drawn WinForms controls for a profile and license screen: a session toggle button, an
 * empty-list placeholder, an active-profile tag, external link buttons, a license-expiry text
 * model, a license badge and hero panel, and an owner-drawn profile list. Each control paints its
 * whole surface in OnPaint with Theme helpers and double buffering. ProfileBadge and LicenseHero
 * read a LicenseNotice from their Notice field and use its Attention and Ink to pick border and
 * text colors. SessionStatus is the only one with timed state: SetState records the old accent and
 * restarts a stopwatch, and a timer repaints until the transition or spinner ends.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Drawing2D = System.Drawing.Drawing2D;

namespace QuadaZo {
/// <summary>
/// Status button whose fill, icon and caption follow a SessionState, with a spinner while the
/// session is starting.
/// </summary>
internal sealed class SessionStatus : Button {
 private SessionState state;
 /// <summary>
 /// When true, painting uses the final accent at once (t = 1) and CanAnimate is false, so no timer
 /// frames run.
 /// </summary>
 private bool still;
 /// <summary>
 /// The tick handler keeps repainting while the state is Starting so the spinner turns; in other
 /// states it stops after 240 ms, just past the 220 ms colour blend.
 /// </summary>
 private readonly System.Windows.Forms.Timer animation=new System.Windows.Forms.Timer{Interval=30};
 /// <summary>
 /// Drives both the colour blend and the spinner angle; SetState restarts it on every change.
 /// </summary>
 private readonly System.Diagnostics.Stopwatch phase=new System.Diagnostics.Stopwatch();
 /// <summary>
 /// Starts at the Off accent, so the first transition blends from the Off colour.
 /// </summary>
 private Color previous=Accent(SessionState.Off);
 public string OnKey="F6", OffKey="F7";
 public SessionStatus(){DoubleBuffered=true;BackColor=Theme.Bg;Font=Theme.Font(9.5f,true);FlatStyle=FlatStyle.Flat;FlatAppearance.BorderSize=0;TabStop=true;AccessibleRole=AccessibleRole.PushButton;Text="Desligado";AccessibleDescription="Clique para ligar ou desligar. F6 liga e F7 desliga.";animation.Tick+=delegate{if(!CanAnimate||(state!=SessionState.Starting&&phase.ElapsedMilliseconds>240))animation.Stop();Invalidate();};}
 /// <summary>
 /// Off and Starting each get their own accent; any other state, including On, gets the third
 /// colour.
 /// </summary>
 private static Color Accent(SessionState value){return value==SessionState.Off?Color.FromArgb(255,72,82):value==SessionState.Starting?Color.FromArgb(103,182,255):Color.FromArgb(93,222,166);}
 /// <summary>
 /// Also false while the owning form is minimised, so no frames are painted while it cannot be
 /// seen; a control not yet on a form counts as visible.
 /// </summary>
 private bool CanAnimate{get{return !still&&Theme.Motion&&Visible&&IsHandleCreated&&(FindForm()==null||FindForm().WindowState!=FormWindowState.Minimized);}}
 /// <summary>
 /// Linear blend per RGB channel; the result is always opaque. Example: R 255 to 93 at t = 0.5
 /// gives 255 + (−162 × 0.5) = 174.
 /// </summary>
 private static Color Blend(Color a,Color b,float t){return Color.FromArgb((int)(a.R+(b.R-a.R)*t),(int)(a.G+(b.G-a.G)*t),(int)(a.B+(b.B-a.B)*t));}
 /// <summary>
 /// Repeating the current state is ignored. Only a change to Starting with animate true leaves
 /// still false; On and Off are drawn at their final colour at once. previous is read before state
 /// is replaced, so the blend starts from the old accent.
 /// </summary>
 public void SetState(SessionState value,bool animate=true){if(state==value&&Text.Length>0)return;previous=Accent(state);state=value;still=!animate||value!=SessionState.Starting;Text=state==SessionState.On?"Ligado":state==SessionState.Starting?"Carregando…":"Desligado";AccessibleName="Sessão "+Text;phase.Restart();if(CanAnimate)animation.Start();else animation.Stop();Invalidate();}
 /// <summary>
 /// t is eased out as 1 − (1 − t)²: at 110 ms the raw 0.5 becomes 0.75. Off and On get a solid fill
 /// with white text, while Starting gets a faint tint with accent-coloured text. The spinner turns
 /// 0.36° per ms, one full turn per second, and its arc is fixed when animation is blocked. If
 /// painting finds the timer stopped but animation allowed again, such as after a restore, it
 /// restarts the timer.
 /// </summary>
 protected override void OnPaint(PaintEventArgs e){Graphics g=e.Graphics;g.SmoothingMode=Drawing2D.SmoothingMode.AntiAlias;g.Clear(Theme.Bg);float t=still?1f:Math.Min(1f,phase.ElapsedMilliseconds/220f);t=1f-(1f-t)*(1f-t);Color accent=Blend(previous,Accent(state),t);bool off=state==SessionState.Off,on=state==SessionState.On;Color text=off||on?Color.White:accent;Rectangle rect=new Rectangle(1,1,Width-3,Height-3);using(var path=Theme.Round(rect,11))using(var fill=new SolidBrush(off?Color.FromArgb(185,25,42):on?Color.FromArgb(15,137,88):Blend(Theme.Bg,accent,0.09f)))using(var line=new Pen(off||on?accent:Blend(Theme.Border,accent,0.22f))){g.FillPath(fill,path);g.DrawPath(line,path);}using(var icon=new Pen(text,1.7f){StartCap=Drawing2D.LineCap.Round,EndCap=Drawing2D.LineCap.Round}){if(state==SessionState.Starting){float sweep=CanAnimate?(phase.ElapsedMilliseconds%1000)*0.36f:270f;g.DrawArc(icon,16,Height/2-7,14,14,sweep,245);if(CanAnimate&&!animation.Enabled)animation.Start();}else{g.DrawArc(icon,16,Height/2-7,14,14,-45,270);g.DrawLine(icon,23,Height/2-10,23,Height/2-2);}}
 // The caption starts after the 43 px icon area, and its width leaves room for the key box on the
 // right.
 TextRenderer.DrawText(g,Text,Font,new Rectangle(43,0,Width-88,Height),text,TextFormatFlags.EndEllipsis|TextFormatFlags.VerticalCenter);
 // The key box is 43 px from the right edge. It shows OffKey while Off and OnKey in the other two
 // states.
 Rectangle keyBox=new Rectangle(Width-43,7,33,Height-14);using(var path=Theme.Round(keyBox,5))using(var fill=new SolidBrush(Blend(Theme.Bg,accent,0.06f)))using(var line=new Pen(Blend(Theme.Border,accent,0.12f))){g.FillPath(fill,path);g.DrawPath(line,path);}using(var f=Theme.Font(8f,true))TextRenderer.DrawText(g,state==SessionState.Off?OffKey:OnKey,f,keyBox,text,TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter);}
 /// <summary>
 /// Hidden controls stop ticking; painting restarts the timer once CanAnimate holds again.
 /// </summary>
 protected override void OnVisibleChanged(EventArgs e){if(!Visible)animation.Stop();base.OnVisibleChanged(e);}
 protected override void Dispose(bool disposing){if(disposing)animation.Dispose();base.Dispose(disposing);}}

/// <summary>
/// Placeholder with a document icon centred horizontally and two centred lines at fixed offsets;
/// the hint ends at y = 91, so a shorter control clips it.
/// </summary>
internal sealed class ProfileEmptyState : Control { public ProfileEmptyState(){DoubleBuffered=true;BackColor=Theme.Bg;} protected override void OnPaint(PaintEventArgs e){Graphics g=e.Graphics;g.SmoothingMode=Drawing2D.SmoothingMode.AntiAlias;g.Clear(Theme.Bg);int x=Width/2;using(var pen=new Pen(Color.FromArgb(90,120,178),1.5f)){g.DrawRectangle(pen,x-9,12,18,22);g.DrawLine(pen,x-4,19,x+4,19);g.DrawLine(pen,x-4,25,x+4,25);}using(var title=Theme.Font(10f,true))using(var hint=Theme.Font(9f,false)){TextRenderer.DrawText(g,"Nenhum perfil salvo",title,new Rectangle(5,42,Width-10,23),Color.FromArgb(190,204,229),TextFormatFlags.EndEllipsis|TextFormatFlags.HorizontalCenter);TextRenderer.DrawText(g,"Crie seu primeiro perfil acima.",hint,new Rectangle(5,68,Width-10,23),Theme.Muted,TextFormatFlags.EndEllipsis|TextFormatFlags.HorizontalCenter);}}}
/// <summary>
/// The paint draws Text itself, so a text change must invalidate the control or the old label stays
/// on screen.
/// </summary>
internal sealed class ActiveProfileTag : Control { public ActiveProfileTag(){DoubleBuffered=true;BackColor=Theme.Card;} protected override void OnTextChanged(EventArgs e){base.OnTextChanged(e);Invalidate();} protected override void OnPaint(PaintEventArgs e){Graphics g=e.Graphics;g.SmoothingMode=Drawing2D.SmoothingMode.AntiAlias;g.Clear(Theme.Card);using(var path=Theme.Round(new Rectangle(1,1,Width-3,Height-3),8))using(var fill=new SolidBrush(Theme.CardLift))g.FillPath(fill,path);using(var pen=new Pen(Color.FromArgb(112,160,255),1.5f)){g.DrawRectangle(pen,14,11,12,16);g.DrawLine(pen,17,16,23,16);g.DrawLine(pen,17,21,23,21);}using(var font=Theme.Font(11f,true))TextRenderer.DrawText(g,Text,font,new Rectangle(37,0,Width-46,Height),Color.White,TextFormatFlags.EndEllipsis|TextFormatFlags.VerticalCenter);}}
/// <summary>
/// Link button whose icon is picked in order: Instagram, then the discord flag, then a third icon
/// that switches from outline to coloured on hover.
/// </summary>
internal sealed class ExternalLink : Button {
 private readonly bool discord;private readonly string caption;private bool hover;
 /// <summary>
 /// IconOnly centres the icon and skips the title text.
 /// </summary>
 public bool IconOnly;public bool Instagram;
 public ExternalLink(bool isDiscord,string title,string note){discord=isDiscord;Text=title;caption=note;DoubleBuffered=true;FlatStyle=FlatStyle.Flat;FlatAppearance.BorderSize=0;Cursor=Cursors.Hand;AccessibleName=title+" · "+note;}
 /// <summary>
 /// Hover is tracked through enter and leave so the gradient, border and third icon can react.
 /// </summary>
 protected override void OnMouseEnter(EventArgs e){hover=true;Invalidate();base.OnMouseEnter(e);}protected override void OnMouseLeave(EventArgs e){hover=false;Invalidate();base.OnMouseLeave(e);}
 protected override void OnPaint(PaintEventArgs e){
  // Instagram is checked first, so it wins over the discord flag for both accent and icon.
  Graphics g=e.Graphics;g.SmoothingMode=Drawing2D.SmoothingMode.AntiAlias;g.Clear(Theme.Side);Color accent=Instagram?Color.FromArgb(218,83,161):discord?Color.FromArgb(88,101,242):Color.FromArgb(56,161,238);
  // The vertical (90°) gradient runs from the accent, or CardLift when not hovered, at the top
  // down to Card.
  using(var path=Theme.Round(new Rectangle(1,1,Width-3,Height-3),12))
  using(var fill=new Drawing2D.LinearGradientBrush(ClientRectangle,hover?accent:Theme.CardLift,Theme.Card,90f))
  using(var line=new Pen(hover?accent:Theme.Border,1.2f)){g.FillPath(fill,path);g.DrawPath(line,path);}
  // The icon is drawn under a translate and scale; saving here lets the restore below keep them
  // off the title text.
  var state=g.Save();
  // Icons are laid out in 28-unit coordinates and scaled to 24 px. With IconOnly and Width 40, x =
  // (40 − 24) / 2 = 8; otherwise the icon sits 14 px from the left.
  float x=IconOnly?(Width-24)/2f:14f,y=(Height-24)/2f;g.TranslateTransform(x,y);g.ScaleTransform(24f/28f,24f/28f);
  if(Instagram){
   using(var pen=new Pen(Color.White,2f)){using(var path=Theme.Round(new Rectangle(3,3,22,22),6))g.DrawPath(pen,path);g.DrawEllipse(pen,9,9,10,10);}using(var dot=new SolidBrush(Color.White))g.FillEllipse(dot,20,6,3,3);
  }else if(discord){
   // The closed outline is filled white, and the two eyes are then painted in the accent colour on
   // top.
   using(var path=new Drawing2D.GraphicsPath()){path.AddBezier(4,6,7,4,9,4,11,4);path.AddLine(11,4,12,6);path.AddBezier(12,6,14,5.5f,16,5.5f,18,6);path.AddLine(18,6,19,4);path.AddBezier(19,4,22,4,24,5,25,6);path.AddBezier(25,6,27,11,28,17,27,21);path.AddBezier(27,21,24,23,22,24,20,24);path.AddLine(20,24,18.5f,21.5f);path.AddBezier(18.5f,21.5f,21,21,22,20,23,19);path.AddBezier(23,19,17,22,11,22,5,19);path.AddBezier(5,19,7,21,8,21,10,21.5f);path.AddLine(10,21.5f,8.5f,24);path.AddBezier(8.5f,24,5,23,2,22,1,21);path.AddBezier(1,21,1,15,2,10,4,6);path.CloseFigure();using(var fill=new SolidBrush(Color.White))g.FillPath(fill,path);}using(var eye=new SolidBrush(accent)){g.FillEllipse(eye,8,12,4,5);g.FillEllipse(eye,17,12,4,5);}
  }else if(!hover){
   using(var pen=new Pen(Color.White,1.8f)){g.DrawEllipse(pen,3,3,22,22);g.DrawEllipse(pen,9,9,10,10);g.DrawLine(pen,14,9,24,9);g.DrawLine(pen,10,18,5,8);g.DrawLine(pen,18,17,12,25);}
  }else{
   // Three 120° sectors starting at 210°, 330° and 90° cover the full circle. A white disc and a
   // smaller blue disc are then drawn over their centre.
   using(var pen=new Pen(Color.FromArgb(200,234,255),1.6f)){pen.StartCap=Drawing2D.LineCap.Round;pen.EndCap=Drawing2D.LineCap.Round;using(var red=new SolidBrush(Color.FromArgb(234,67,53)))g.FillPie(red,3,3,22,22,210,120);using(var yellow=new SolidBrush(Color.FromArgb(251,188,5)))g.FillPie(yellow,3,3,22,22,330,120);using(var green=new SolidBrush(Color.FromArgb(52,168,83)))g.FillPie(green,3,3,22,22,90,120);using(var white=new SolidBrush(Color.White))g.FillEllipse(white,8,8,12,12);using(var blue=new SolidBrush(Color.FromArgb(66,133,244)))g.FillEllipse(blue,9,9,10,10);}
  }
  g.Restore(state);
  // Title text starts at x = 51, to the right of the 24 px icon.
  if(!IconOnly)using(var font=Theme.Font(9.5f,true))TextRenderer.DrawText(g,Text,font,new Rectangle(51,0,Width-61,Height),Color.White,TextFormatFlags.EndEllipsis|TextFormatFlags.VerticalCenter);
 }
}

/// <summary>
/// Display model for license status: headline, detail line, warning flags, and the colour to draw
/// warnings in.
/// </summary>
internal sealed class LicenseNotice {
 public string Status,Detail;
 public bool Attention,Expired;
 /// <summary>
 /// Coral when expired, amber otherwise; it is used only where Attention is set.
 /// </summary>
 public Color Ink{get{return Expired?Color.FromArgb(255,137,146):Color.FromArgb(234,199,124);}}
 public static LicenseNotice For(LicenseData license,DateTime now,bool english){
  // No license gives pending-activation text with both flags false.
  if(license==null)return new LicenseNotice{Status="Ativação pendente",Detail="Ative sua licença para começar."};
  if(license.Lifetime)return new LicenseNotice{Status="Vitalício",Detail="Acesso sem vencimento · vinculado a este PC"};
  // Expires is read as UTC ticks and compared with now in UTC. soon also holds for expired
  // licenses because rest ≤ 0 ≤ 7 days, so Attention is set whenever Expired is. Example: 3 days
  // left gives soon true and expired false.
  DateTime expires=new DateTime(license.Expires,DateTimeKind.Utc);TimeSpan rest=expires-now.ToUniversalTime();bool expired=rest<=TimeSpan.Zero,soon=rest<=TimeSpan.FromDays(7);
  System.Globalization.CultureInfo culture=System.Globalization.CultureInfo.GetCultureInfo(english?"en-US":"pt-BR");
  // The date is shown in local time, formatted with the chosen culture's month names and time
  // style.
  string date=expires.ToLocalTime().ToString(english?"MMM d, yyyy 'at' h:mm tt":"dd/MM/yyyy 'às' HH:mm",culture);
  string lead=english?(expired?"Expired on ":"Expires on "):(expired?"Venceu em ":"Vence em ");
  // Expired is tested before soon, since every expired license also meets the soon test; only
  // licenses with more than 7 days left get LicenseCore.Remaining.
  return new LicenseNotice{Status=expired?"Licença vencida":soon?"Vence em breve":LicenseCore.Remaining(license,now),Detail=lead+date,Attention=soon,Expired=expired};
 }
}

/// <summary>
/// Compact account button showing a name line and a status line, with a crown for lifetime
/// licenses.
/// </summary>
internal sealed class ProfileBadge : Button {
 public string Person="Ativar acesso",Days="Ativação pendente";public bool Lifetime;
 public LicenseNotice Notice;
 public ProfileBadge(){DoubleBuffered=true;FlatStyle=FlatStyle.Flat;FlatAppearance.BorderSize=0;Cursor=Cursors.Hand;AccessibleName="Minha conta e licença";}
 protected override void OnPaint(PaintEventArgs e){
  Graphics g=e.Graphics;g.SmoothingMode=Drawing2D.SmoothingMode.AntiAlias;g.Clear(Theme.Bg);
  Color gold=Color.FromArgb(231,190,102);
  // Border priority: focus blue, then a half-and-half mix of Border and Notice.Ink when Attention
  // is set, then a dark gold for lifetime, then the plain border.
  using(var p=Theme.Round(new Rectangle(0,0,Width-1,Height-1),10))using(var fill=new SolidBrush(Theme.CardLift))using(var line=new Pen(Focused?Theme.Blue:Notice!=null&&Notice.Attention?Theme.Mix(Theme.Border,Notice.Ink,.5f):(Lifetime?Color.FromArgb(90,76,48):Theme.Border))){
   g.FillPath(fill,p);g.DrawPath(line,p);
  }
  using(var font=Theme.Font(10,true))using(var small=Theme.Font(8.5f,false)){
   // The name goes through UiLanguage.T only while there is no current license, when Person still
   // holds placeholder text.
   TextRenderer.DrawText(g,LicenseService.Current==null?UiLanguage.T(Person):Person,font,new Rectangle(13,5,Width-25,23),Color.White,TextFormatFlags.EndEllipsis);
   if(Lifetime)Theme.Crown(g,new Rectangle(12,30,17,15),gold);
   // With the crown the status text moves right from 13 to 35 px and narrows to match; lifetime
   // text is gold and overrides the notice colour.
   TextRenderer.DrawText(g,UiLanguage.T(Days),small,new Rectangle(Lifetime?35:13,28,Width-(Lifetime?42:20),20),Lifetime?gold:(Notice!=null&&Notice.Attention?Notice.Ink:Theme.Muted),TextFormatFlags.EndEllipsis);
  }
 }
}

/// <summary>
/// Large license header: first name, server status pill, expiry detail, and a days box on the
/// right.
/// </summary>
internal sealed class LicenseHero : Control {
 public string Person,Days,Detail;public bool Lifetime,ServerConnected,ServerChecked;
 public LicenseNotice Notice;
 /// <summary>
 /// Takes the first whitespace-separated word, so " Ana Souza " gives "Ana"; a blank name falls
 /// back to the machine name.
 /// </summary>
 private static string FirstName(string name){return string.IsNullOrWhiteSpace(name)?Environment.MachineName:name.Trim().Split((char[])null,StringSplitOptions.RemoveEmptyEntries)[0];}
 public LicenseHero(){DoubleBuffered=true;Height=144;BackColor=Theme.Bg;}
 protected override void OnPaint(PaintEventArgs e){
  Graphics g=e.Graphics;g.SmoothingMode=Drawing2D.SmoothingMode.AntiAlias;
  Color gold=Color.FromArgb(234,199,124);
  Rectangle rect=new Rectangle(1,1,Width-3,Height-3);
  using(var path=Theme.Round(rect,16))
  using(var fill=new Drawing2D.LinearGradientBrush(rect,Theme.CardLift,Theme.Card,0f))
  using(var line=new Pen(Lifetime?Color.FromArgb(87,77,57):Theme.Border)){g.FillPath(fill,path);g.DrawPath(line,path);}
  Theme.Text(g,"SEU PERFIL",27,25,8,Theme.Muted,true);
  // The name area is at least 40 px wide and leaves 253 px on the right for the days box.
  using(var font=Theme.Font(23,true))TextRenderer.DrawText(g,LicenseService.Current==null?UiLanguage.T(Person??"Ativar acesso"):FirstName(Person),font,new Rectangle(25,46,Math.Max(40,Width-253),40),Color.White,TextFormatFlags.EndEllipsis);
  Color connection=Color.FromArgb(82,211,169);Rectangle status=new Rectangle(28,96,242,29);
  using(var path=Theme.Round(status,9))using(var fill=new SolidBrush(Theme.Mix(Theme.Card,connection,.07f)))g.FillPath(fill,path);
  using(var fill=new SolidBrush(connection))g.FillEllipse(fill,39,107,7,7);
  using(var font=Theme.Font(9,true))TextRenderer.DrawText(g,UiLanguage.T("Conectado no servidor"),font,new Rectangle(53,97,208,27),connection,TextFormatFlags.EndEllipsis|TextFormatFlags.VerticalCenter);
  // The detail is right-aligned next to the status pill and omitted for lifetime licenses; its
  // left edge never goes below 28.
  if(!Lifetime)using(var font=Theme.Font(8,false))TextRenderer.DrawText(g,UiLanguage.T(Detail??""),font,new Rectangle(Math.Max(28,Width-260),99,232,25),Theme.Muted,TextFormatFlags.EndEllipsis|TextFormatFlags.Right);
  // The days box is anchored 212 px from the right edge, so it follows the control's width.
  Rectangle days=new Rectangle(Width-212,43,183,48);
  using(var path=Theme.Round(days,12))
  using(var fill=new Drawing2D.LinearGradientBrush(days,Lifetime?Color.FromArgb(53,44,29):Theme.CardLift,Lifetime?Color.FromArgb(29,28,28):Theme.Card,90f))
  using(var line=new Pen(Lifetime?Color.FromArgb(108,87,48):Theme.Border)){g.FillPath(fill,path);g.DrawPath(line,path);}
  if(Lifetime)Theme.Crown(g,new Rectangle(days.X+15,days.Y+12,28,24),gold);
  // The text sits inside the box, inset 54 px when the crown is shown and 13 px otherwise.
  using(var font=Theme.Font(10.5f,true))TextRenderer.DrawText(g,UiLanguage.T(Days??"Ativação pendente"),font,new Rectangle(days.X+(Lifetime?54:13),days.Y,days.Width-(Lifetime?62:26),days.Height),Lifetime?gold:(Notice!=null&&Notice.Attention?Notice.Ink:Theme.Muted),TextFormatFlags.EndEllipsis|TextFormatFlags.VerticalCenter);
 }
}

/// <summary>
/// Owner-drawn list with fixed 38 px rows, each showing a document icon and the item text.
/// </summary>
internal sealed class ProfileList : ListBox {
 public ProfileList(){DrawMode=DrawMode.OwnerDrawFixed;ItemHeight=38;BorderStyle=BorderStyle.None;IntegralHeight=false;BackColor=Theme.Bg;ForeColor=Color.White;Font=Theme.Font(10,false);}
 /// <summary>
 /// Index −1 arrives when the list has no items. Each row first clears its bounds to the
 /// background, and a rounded highlight is added for the selected row. Text comes from GetItemText,
 /// so DisplayMember or ToString decides the label.
 /// </summary>
 protected override void OnDrawItem(DrawItemEventArgs e){if(e.Index<0)return;Graphics g=e.Graphics;g.SmoothingMode=Drawing2D.SmoothingMode.AntiAlias;bool selected=(e.State&DrawItemState.Selected)!=0;using(var back=new SolidBrush(Theme.Bg))g.FillRectangle(back,e.Bounds);if(selected){using(var path=Theme.Round(new Rectangle(e.Bounds.X+2,e.Bounds.Y+2,e.Bounds.Width-4,e.Bounds.Height-4),7))using(var fill=new SolidBrush(Color.FromArgb(19,39,80)))g.FillPath(fill,path);}using(var pen=new Pen(selected?Color.FromArgb(112,160,255):Theme.Muted,1.3f)){g.DrawRectangle(pen,e.Bounds.X+13,e.Bounds.Y+10,12,16);g.DrawLine(pen,e.Bounds.X+16,e.Bounds.Y+15,e.Bounds.X+22,e.Bounds.Y+15);g.DrawLine(pen,e.Bounds.X+16,e.Bounds.Y+20,e.Bounds.X+22,e.Bounds.Y+20);}TextRenderer.DrawText(g,GetItemText(Items[e.Index]),Font,new Rectangle(e.Bounds.X+37,e.Bounds.Y,e.Bounds.Width-49,e.Bounds.Height),selected?Color.White:Theme.Muted,TextFormatFlags.EndEllipsis|TextFormatFlags.VerticalCenter);}}
}
