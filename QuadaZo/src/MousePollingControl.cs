/*
 * Lets the user choose a mouse and change its polling rate by starting a bundled Python helper for
 * each request, which gets one JSON command on stdin and returns one JSON result on stdout.
 * Display rebuilds the device list and one button per reported rate from that result, and clicking
 * a rate stores it in requested. The working flag, set through Busy, stops refreshes and applies
 * from overlapping and decides which controls are enabled. With hardware false no query is
 * started, and a placeholder is shown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
namespace QuadaZo {
 internal sealed class MousePollingControl:UserControl {
  /// <summary>
  /// current holds the last successful result, whose token Apply sends back; requested is the
  /// chosen rate in Hz, with 0 meaning none.
  /// </summary>
  readonly StyledCombo devices; readonly FlowLayoutPanel rates; readonly FlatButton apply,read; readonly ReadableLabel state,empty; readonly ReadableLabel deviceHeading,rateHeading; MousePollingResult current; bool working; int requested;
  public MousePollingControl(bool hardware){Height=205;BackColor=Theme.Card;
   deviceHeading=new ReadableLabel{Text="DISPOSITIVO",ForeColor=Theme.Muted,Font=Theme.Font(8,true)};devices=new StyledCombo{DropDownStyle=ComboBoxStyle.DropDownList,ForeColor=Color.White,BackColor=Theme.Bg};
   rateHeading=new ReadableLabel{Text="TAXA DE RESPOSTA · POLLING RATE",ForeColor=Theme.Muted,Font=Theme.Font(8,true)};rates=new FlowLayoutPanel{WrapContents=false,AutoScroll=false,BackColor=Theme.Card,Margin=Padding.Empty};
   apply=new FlatButton("Aplicar taxa",true);read=new FlatButton("Consultar",false);
   state=new ReadableLabel{ForeColor=Theme.Muted,Font=Theme.Font(9),AutoEllipsis=false};empty=new ReadableLabel{ForeColor=Theme.Muted,Font=Theme.Font(10),Text="Consultando taxas suportadas…"};
   Controls.Add(deviceHeading);Controls.Add(devices);Controls.Add(rateHeading);Controls.Add(rates);Controls.Add(apply);Controls.Add(read);Controls.Add(state);
   rates.Controls.Add(empty);empty.Size=new Size(500,34);read.Enabled=hardware;apply.Enabled=false;state.Text=hardware?"Consultando o mouse conectado…":"Abra o aplicativo para consultar o mouse conectado.";
   // Display sets SelectedIndex while working is true, so this handler returns early then instead
   // of starting a second query.
   read.Click+=async delegate{await RefreshDevice();};devices.SelectedIndexChanged+=async delegate{if(working||!hardware)return;await RefreshDevice();};
   apply.Click+=async delegate{await Apply();};Load+=async delegate{if(hardware)await RefreshDevice();};Resize+=delegate{Arrange();};if(!hardware)Placeholder("Consulta disponível no aplicativo");Arrange();
  }
  /// <summary>
  /// Widths are clamped so a narrow control still gives the combo at least 140 px and keeps the
  /// button from sliding left of x = 148.
  /// </summary>
  void Arrange(){deviceHeading.SetBounds(3,0,Math.Max(100,Width-6),20);devices.SetBounds(3,22,Math.Max(140,Width-126),36);read.SetBounds(Math.Max(148,Width-116),22,110,36);
   rateHeading.SetBounds(3,70,Width-6,22);rates.SetBounds(0,96,Math.Max(80,Width-140),40);apply.SetBounds(Math.Max(148,Width-130),97,124,36);state.SetBounds(3,148,Math.Max(100,Width-8),54);}
  static Task<MousePollingResult> Request(object command){return Task.Run(delegate(){string root=AppDomain.CurrentDomain.BaseDirectory;
    using(Process p=new Process{StartInfo=new ProcessStartInfo(Path.Combine(root,"runtime","python.exe"),"\""+Path.Combine(root,"mouse_polling.py")+"\""){UseShellExecute=false,CreateNoWindow=true,RedirectStandardInput=true,RedirectStandardOutput=true,RedirectStandardError=true}}){
    // Closing stdin marks the end of the single JSON command. Both outputs are read while the
    // helper runs, so a long listing or warning can't fill a pipe and block it.
    p.Start();Task<string> reading=p.StandardOutput.ReadToEndAsync();p.StandardError.ReadToEndAsync();p.StandardInput.WriteLine(new JavaScriptSerializer().Serialize(command));p.StandardInput.Close();
    // 18000 ms is an 18-second limit; on timeout the helper is killed and the message reaches
    // state through the callers' catch blocks.
    if(!p.WaitForExit(18000)){try{p.Kill();}catch{}throw new Exception("O mouse não respondeu. Movimente-o e consulte novamente.");}
    string output=reading.Result;if(string.IsNullOrWhiteSpace(output))throw new Exception("Não foi possível consultar o mouse.");
    return new JavaScriptSerializer().Deserialize<MousePollingResult>(output);}});}
  /// <summary>
  /// Apply is enabled only for a confirmed, non-onboard result with a chosen rate; if onboard is
  /// true, it stays disabled whatever is clicked.
  /// </summary>
  void Busy(bool value){working=value;read.Enabled=!value;devices.Enabled=!value&&devices.Items.Count>0;rates.Enabled=!value;apply.Enabled=!value&&current!=null&&current.ok&&!current.onboard&&requested>0;}
  void Placeholder(string text){ClearRates();empty.Text=text;rates.Controls.Add(empty);requested=0;}
  /// <summary>
  /// The rate buttons taken out are disposed; the placeholder label is only removed, to be shown again.
  /// </summary>
  void ClearRates(){foreach(Control c in rates.Controls.OfType<FlatButton>().ToArray())c.Dispose();rates.Controls.Clear();}
  /// <summary>
  /// The device list is rebuilt only when the result carries one, and the entry whose id equals
  /// selected becomes the selection.
  /// </summary>
  void Display(MousePollingResult result){current=result;if(result!=null&&result.devices!=null){devices.Items.Clear();foreach(MouseDescriptor d in result.devices){devices.Items.Add(d);if(d.id==result.selected)devices.SelectedIndex=devices.Items.Count-1;}}
   // A failed result keeps the device list but shows the helper's error text.
   ClearRates();requested=0;if(result==null||!result.ok){Placeholder("Taxa não informada pelo dispositivo");state.Text=result==null?"Não foi possível consultar o mouse.":result.error;return;}
   // Each button's handler uses its own rate: it stores it, marks only that button as primary, and
   // calls Busy(false) to re-evaluate the Apply button.
   foreach(int hz in result.rates??new int[0]){int captured=hz;FlatButton button=new FlatButton(captured+" Hz",captured==result.current){Width=76,Height=34,Margin=new Padding(0,0,5,0),Tag=captured};if(captured==result.current)requested=captured;button.Click+=delegate{requested=captured;foreach(FlatButton b in rates.Controls){b.Primary=(int)b.Tag==captured;b.Invalidate();}Busy(false);};rates.Controls.Add(button);}
   state.Text=result.onboard?"Taxa atual: "+result.current+" Hz. O perfil interno do mouse controla esta configuração.":"Taxa atual: "+result.current+" Hz · confirmada pelo dispositivo. Selecione uma taxa e clique em Aplicar.";}
  /// <summary>
  /// The selected device id is read before anything changes and is null when nothing is selected,
  /// as on first load; the IsDisposed checks skip UI updates if the control closed while the helper
  /// ran.
  /// </summary>
  async Task RefreshDevice(){if(working)return;string selected=devices.SelectedItem is MouseDescriptor?((MouseDescriptor)devices.SelectedItem).id:null;Busy(true);Placeholder("Consultando taxas suportadas…");state.Text="Mantenha o mouse ligado enquanto a consulta termina.";try{MousePollingResult result=await Request(new{action="inspect",device=selected});if(!IsDisposed)Display(result);}catch(Exception ex){if(!IsDisposed){current=null;Placeholder("Consulta indisponível");state.Text=ex.Message;}}finally{if(!IsDisposed)Busy(false);}}
  /// <summary>
  /// The rate and token are copied before the await; if the device confirms a different rate, for
  /// example 500 Hz after 1000 was requested, the mismatch message replaces the status text.
  /// </summary>
  async Task Apply(){if(working||current==null||!current.ok||current.onboard||requested<=0)return;int target=requested;string token=current.token;Busy(true);state.Text="Aplicando e confirmando a taxa no mouse…";try{MousePollingResult result=await Request(new{action="apply",token=token,hz=target});if(!IsDisposed){Display(result);if(result!=null&&result.ok&&result.current!=target)state.Text="A taxa solicitada não foi confirmada.";}}catch(Exception ex){if(!IsDisposed)state.Text=ex.Message;}finally{if(!IsDisposed)Busy(false);}}
 }
}
