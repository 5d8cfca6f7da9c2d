/*
 * Measures round-trip ping to a host and looks up the public IP address at the same time, keeping
 * the results as display text and raising Changed after each one finishes. Start runs the work
 * once; after Dispose, results are dropped and Changed is no longer raised.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace QuadaZo {
sealed class ConnectionPing : IDisposable {
bool started; bool disposed;
public string Text="Ping: —";
public string PublicIp="";
public event Action Changed;

public ConnectionPing(Func<bool> active){}

public async void Start(){
// A second Start, or a Start after Dispose, returns at once, so each instance measures no more
// than once.
if(started||disposed)return;
started=true;
await Task.WhenAll(MeasurePing(),MeasureIp());
}

void Notify(){if(!disposed&&Changed!=null)Changed();}

async Task MeasurePing(){
try{
using(var sender=new Ping()){
// CONTROL_X_PING_HOST points the ping elsewhere, such as this machine in a test run.
var reply=await sender.SendPingAsync(Environment.GetEnvironmentVariable("CONTROL_X_PING_HOST")??"1.1.1.1",1200);
// A successful reply of 23 ms gives "Ping: 23 ms".
if(!disposed)Text=reply.Status==IPStatus.Success?"Ping: "+reply.RoundtripTime+" ms":"Ping indisponível";
}
}catch{ if(!disposed)Text="Ping indisponível"; }
Notify();
}

async Task MeasureIp(){
try{
string ip=await Task.Run(delegate{
var request=(HttpWebRequest)WebRequest.Create("https://api.ipify.org");
request.Timeout=4000;
request.ReadWriteTimeout=4000;
request.AllowAutoRedirect=false;
using(var response=request.GetResponse())
using(var stream=response.GetResponseStream())
using(var reader=new StreamReader(stream)){
// One char beyond a 64-char body lets the next check spot text that is too long for an address.
char[] buffer=new char[65];
int read=reader.ReadBlock(buffer,0,buffer.Length);
// A full buffer means the body is at least 65 chars, so it is rejected without parsing.
if(read>=65)return "";
IPAddress parsed;
string value=new String(buffer,0,read).Trim();
return IPAddress.TryParse(value,out parsed)?parsed.ToString():"";
}
});
if(!disposed)PublicIp=ip;
}catch{}
// Changed is raised even after a failure, and PublicIp then keeps its earlier value.
Notify();
}

public void Dispose(){ disposed=true; }
}
}
