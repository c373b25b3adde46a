/*
 * Builds the window that picks a workbook, a sheet and an output table, edits the shared settings
 * and runs the converter on a BackgroundWorker. Start fills the converter's fields and passes the
 * header-only flag as the worker argument. DoWork opens, writes and closes on the worker thread,
 * while the progress and completion handlers update the controls on the UI thread. Stop only
 * raises the converter's Stopped flag for the running job to notice.
 */
namespace XlsToDbf{
internal class MainForm:System.Windows.Forms.Form{
/// <summary>
/// Indexed by ProgressKind, with {0} as the file name and {1} as the percent, so a writingType
/// report at 40 shows "Writing records: 40%".
/// </summary>
private static readonly string[]messages={"Reading {0}","Workbook read","Writing records: {1}%","Finished {0}","Nothing written to {0}"};
internal readonly XlsToDbfConverter converter=new XlsToDbfConverter();
internal readonly System.ComponentModel.BackgroundWorker worker=new System.ComponentModel.BackgroundWorker{WorkerReportsProgress=true};
/// <summary>
/// Replaceable, so tests can answer prompts without showing a message box.
/// </summary>
internal System.Func<string,string,System.Windows.Forms.MessageBoxButtons,System.Windows.Forms.DialogResult>ask=System.Windows.Forms.MessageBox.Show;
internal readonly System.Windows.Forms.TextBox input,output;
internal readonly System.Windows.Forms.ComboBox sheets;
internal readonly System.Windows.Forms.Label status;
private readonly System.Windows.Forms.ProgressBar progress;
private readonly System.Windows.Forms.PictureBox spinner;
private readonly System.Windows.Forms.Button convert,header,stop;
public MainForm(){
Text=converter.DisplayName()+" "+converter.Version();
Icon=Converters.Properties.Resources.Xls2dbfIcon();
ClientSize=new System.Drawing.Size(520,500);
Add(new System.Windows.Forms.PictureBox{Image=Converters.Properties.Resources.xls2dbf,SizeMode=System.Windows.Forms.PictureBoxSizeMode.Zoom,Height=64},10,10,64,"");
Add(new System.Windows.Forms.Button(),84,10,90,"Workbook...").Click+=(sender,args)=>Browse(new System.Windows.Forms.OpenFileDialog(),"Workbooks|*.xls;*.xlsx",input);
input=Add(new System.Windows.Forms.TextBox(),180,10,330,"");
sheets=Add(new System.Windows.Forms.ComboBox{DropDownStyle=System.Windows.Forms.ComboBoxStyle.DropDownList},180,40,330,"");
Add(new System.Windows.Forms.Button(),84,70,90,"Table...").Click+=(sender,args)=>Browse(new System.Windows.Forms.SaveFileDialog(),"Tables|*.dbf",output);
output=Add(new System.Windows.Forms.TextBox(),180,70,330,"");
Add(new System.Windows.Forms.PropertyGrid{SelectedObject=AppContext.ConversionSettings,Height=300},10,100,500,"");
convert=Add(new System.Windows.Forms.Button(),10,410,100,"Convert");
header=Add(new System.Windows.Forms.Button(),120,410,100,"Header only");
stop=Add(new System.Windows.Forms.Button{Enabled=false},230,410,100,"Stop");
spinner=Add(new System.Windows.Forms.PictureBox{Image=Converters.Properties.Resources.spinner,Visible=false,Height=24},340,410,24,"");
progress=Add(new System.Windows.Forms.ProgressBar(),10,440,500,"");
status=Add(new System.Windows.Forms.Label(),10,470,500,"");
input.TextChanged+=(sender,args)=>InputChanged();
convert.Click+=(sender,args)=>Start(false);
header.Click+=(sender,args)=>Start(true);
stop.Click+=(sender,args)=>converter.Stopped=true;
worker.DoWork+=(sender,args)=>{
// The header-only or data step runs only if Open succeeded, and Close runs after either returns.
args.Result=converter.Open(worker)&&((bool)args.Argument?converter.CreateHeaderOnly(worker):converter.ConvertData(worker));
converter.Close();
};
worker.ProgressChanged+=(sender,args)=>{
ProgressReport report=(ProgressReport)args.UserState;
progress.Value=report.Percent;
status.Text=string.Format(messages[(int)report.Kind],report.FileName,report.Percent);
};
worker.RunWorkerCompleted+=(sender,args)=>{
Running(false);
// An exception shows its message; otherwise a true result reports the record count, prefixed when
// the run was stopped.
status.Text=!(args.Error is null)?args.Error.Message:(bool)args.Result?string.Format("{0}{1} records written to {2}",converter.Stopped?"Stopped: ":"",converter.RecordCount,converter.OutputFile):"No table written to "+converter.OutputFile;
};
}
private T Add<T>(T control,int x,int y,int width,string text)where T:System.Windows.Forms.Control{
control.Location=new System.Drawing.Point(x,y);
control.Width=width;
control.Text=text;
Controls.Add(control);
return control;
}
private void Browse(System.Windows.Forms.FileDialog dialog,string filter,System.Windows.Forms.TextBox box){
dialog.Filter=filter;
if(dialog.ShowDialog(this)==System.Windows.Forms.DialogResult.OK){
box.Text=dialog.FileName;
}
dialog.Dispose();
}
private void InputChanged(){
sheets.Items.Clear();
// Sheets are listed only for an existing file, and only then is the output path proposed from the
// converter's name for the input with a .dbf extension.
if(!(System.IO.File.Exists(input.Text))){
return;
}
sheets.Items.AddRange(converter.GetSheetNames(input.Text,false).ToArray());
if(sheets.Items.Count>0){
sheets.SelectedIndex=0;
}
output.Text=System.IO.Path.ChangeExtension(converter.PassThroughName(input.Text),".dbf");
}
private void Running(bool running){
convert.Enabled=!(running);
header.Enabled=!(running);
stop.Enabled=running;
spinner.Visible=running;
}
internal void Start(bool headerOnly){
if(input.Text.Length==0||sheets.SelectedItem is null){
ask("Choose an input workbook and a sheet.",Text,System.Windows.Forms.MessageBoxButtons.OK);
return;
}
// A null target means the existing file is to be left alone, so nothing starts.
string target=Target(output.Text);
if(target is null){
status.Text="Skipped: "+output.Text+" exists";
return;
}
output.Text=target;
converter.InputFile=input.Text;
converter.OutputFile=target;
converter.SheetName=(string)sheets.SelectedItem;
// Clearing the stop flag and the count here keeps a previous run's values out of the new status.
converter.Stopped=false;
converter.RecordCount=0;
Running(true);
worker.RunWorkerAsync(headerOnly);
}
private string Target(string path){
if(!(System.IO.File.Exists(path))){
return path;
}
// Asks only when the setting says so: Yes overwrites, No appends, and any other answer skips.
Conversion.ExistingFileAction action=AppContext.ConversionSettings.ExistingFile;
if(action==Conversion.ExistingFileAction.askType){
System.Windows.Forms.DialogResult answer=ask(path+" exists. Yes: overwrite it, No: append to it, Cancel: skip.",Text,System.Windows.Forms.MessageBoxButtons.YesNoCancel);
action=answer==System.Windows.Forms.DialogResult.Yes?Conversion.ExistingFileAction.overwriteType:answer==System.Windows.Forms.DialogResult.No?Conversion.ExistingFileAction.useType:Conversion.ExistingFileAction.skipType;
}
switch(action){
case Conversion.ExistingFileAction.overwriteType:
// Overwriting also deletes both memo extensions, so a new table never inherits an old memo file.
System.IO.File.Delete(path);
System.IO.File.Delete(System.IO.Path.ChangeExtension(path,".dbt"));
System.IO.File.Delete(System.IO.Path.ChangeExtension(path,".fpt"));
return path;
case Conversion.ExistingFileAction.useType:
return path;
case Conversion.ExistingFileAction.uniqueType:
string unique=path;
// Inserts _1, _2 and so on before the extension until a free name is found: out.dbf becomes
// out_1.dbf, or out_2.dbf if that exists too.
for(int number=1;System.IO.File.Exists(unique);number++){
unique=path.Insert(path.Length-System.IO.Path.GetExtension(path).Length,"_"+number);
}
return unique;
}
// Any other action, including skip, returns null.
return null;
}
}
}
