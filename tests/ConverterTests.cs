/*
 * Exercises the converter and the window end to end against sample workbooks with xUnit. Tests run
 * one at a time because they all share the static settings object, which the constructor resets.
 * Convert runs a conversion directly, and Dump parses the written table back into text lines, so
 * expectations read as field lists and padded values. Each test changes settings, converts, and
 * compares lines or raw memo bytes.
 */
[assembly:Xunit.CollectionBehavior(DisableTestParallelization=true)]
namespace XlsToDbf{
public class ConverterTests:Xunit.Assert{
public ConverterTests(){
AppContext.ConversionSettings=new ConversionSettings();
}
private static string Temp(){
return System.IO.Path.ChangeExtension(System.IO.Path.Combine(System.IO.Path.GetTempPath(),System.IO.Path.GetRandomFileName()),".dbf");
}
private static string Convert(string file,string sheet,string output=null,bool converted=true){
output=output??Temp();
XlsToDbfConverter converter=new XlsToDbfConverter{InputFile=file,OutputFile=output,SheetName=sheet};
System.ComponentModel.BackgroundWorker worker=new System.ComponentModel.BackgroundWorker{WorkerReportsProgress=true};
Equal(converted,converter.Open(worker)&&converter.ConvertData(worker));
converter.Close();
return output;
}
private static string Text(string output,string extension,int offset,int length){
return System.Text.Encoding.ASCII.GetString(System.IO.File.ReadAllBytes(System.IO.Path.ChangeExtension(output,extension)),offset,length);
}
private static System.Collections.Generic.List<string>Dump(string path){
byte[]data=System.IO.File.ReadAllBytes(path);
// Format 7 tables are recognised by the low three bits of the version byte: 0x04 and 0x8C both
// give 4, while 0x03, 0x83, 0x8B, 0xF5, 0x30 and 0x31 do not.
bool seven=(data[0]&7)==4;
int size=seven?48:32,name=seven?32:11,at=seven?68:32,headerLength=data[8]|data[9]<<8,recordLength=data[10]|data[11]<<8,count=System.BitConverter.ToInt32(data,4);
System.Collections.Generic.List<int>widths=new System.Collections.Generic.List<int>();
string line="";
for(;data[at]!=0x0D;at+=size){
widths.Add(data[at+name+(seven?1:5)]);
line+=string.Format("{0} {1}{2}.{3}|",System.Text.Encoding.ASCII.GetString(data,at,name).TrimEnd('\0'),(char)data[at+name],widths[widths.Count-1],data[at+name+(seven?2:6)]);
}
System.Collections.Generic.List<string>lines=new System.Collections.Generic.List<string>{line};
for(int record=0;record<count;record++){
/// <summary>
/// The +1 skips the deletion flag at the start of each record.
/// </summary>
at=headerLength+record*recordLength+1;
line="";
foreach(int width in widths){
line+=System.Text.Encoding.ASCII.GetString(data,at,width)+"|";
at+=width;
}
lines.Add(line);
}
// Exactly one 0x1A byte must follow the last record.
Equal(new byte[]{0x1A},System.Linq.Enumerable.Skip(data,headerLength+count*recordLength));
return lines;
}
[Xunit.Theory]
[Xunit.InlineData("sample.xls","C255.0|","red fruit")]
[Xunit.InlineData("sample.xlsx","M10.0|","         1|")]
public void ConvertsEachSheet(string file,string note,string apple){
string output=Convert(file,"Fruit");
System.Collections.Generic.List<string>rows=Dump(output);
Equal("Name C5.0|Qty N5.2|Price N4.2|When D8.0|Paid L1.0|Note "+note,rows[0]);
StartsWith("Apple| 3.00|1.25|20240115|T|"+apple,rows[1]);
StartsWith("Pear |12.00|0.50|20231231|F|",rows[2]);
StartsWith("Plum | 7.00|2.00|20220601|T|          ",rows[3]);
if(note[0]=='M'){
// Memo block 1 holds "red fruit" with two end markers, 11 bytes; the 300 x's plus markers fill the
// next 512-byte block, starting at 1024.
Equal("red fruit\x1A\x1A",Text(output,".dbt",512,11));
Equal(new string('x',300)+"\x1A\x1A",Text(output,".dbt",1024,302));
}else{
Contains(new string('x',255),rows[2]);
}
Equal(new[]{"Code C2.0|Date_text C10.0|","A1|15/01/2024|","B2|31/12/2023|"},Dump(Convert(file,"Other")));
}
[Xunit.Fact]
public void SettingsShapeTheTable(){
ConversionSettings settings=AppContext.ConversionSettings;
settings.UpperCaseNames=true;
settings.DecimalPlaces=1;
settings.ColumnTypes=new[]{"C(8)"};
settings.FieldOverrides=new[]{"PRICE=N(8.3)"};
Equal(new[]{"NAME C8.0|QTY N2.0|PRICE N8.3|WHEN D8.0|PAID L1.0|NOTE M10.0|","Apple   | 3|   1.250|20240115|T|         1|"},System.Linq.Enumerable.Take(Dump(Convert("sample.xlsx","Fruit")),2));
settings.ColumnTypes=new[]{"C","D"};
Equal(new[]{"CODE C2.0|DATE_TEXT D8.0|","A1|20240115|","B2|20231231|"},Dump(Convert("sample.xlsx","Other")));
settings.DateFormat=1;
Equal("A1|        |",Dump(Convert("sample.xlsx","Other"))[1]);
settings.StartRow=1;
Equal(new[]{"A1 C2.0|FLD_0002 D8.0|","B2|        |"},Dump(Convert("sample.xlsx","Other")));
}
[Xunit.Fact]
public void SecondRunAppends(){
string output=Convert("sample.xlsx","Fruit");
// Reusing the same output appends, so Pear's memo in the second run lands in block 4, at
// 4*512=2048, after blocks 1 to 3.
Convert("sample.xlsx","Fruit",output);
System.Collections.Generic.List<string>rows=Dump(output);
Equal(7,rows.Count);
Equal("Pear |12.00|0.50|20231231|F|         4|",rows[5]);
Equal(new string('x',300),Text(output,".dbt",2048,300));
}
[Xunit.Fact]
public void LongNamesFitDbase7(){
// Ten-character names fit the 11-byte slot, while format 6 keeps 31 characters of each name in its
// 32-byte slot.
Equal("Quantity_o N4.2|Quanti0001 C1.0|",Dump(Convert("long.xlsx","Long"))[0]);
AppContext.ConversionSettings.OutputFormat=6;
string output=Convert("long.xlsx","Long");
Equal(4,System.IO.File.ReadAllBytes(output)[0]);
Equal(new[]{"Quantity_of_items_in_the_wareho N4.2|Quantity_of_items_in_the_shop C1.0|","5.00|x|"},Dump(output));
}
[Xunit.Theory]
[Xunit.InlineData(2,0x8B,".dbt",1032)]
[Xunit.InlineData(3,0xF5,".fpt",584)]
[Xunit.InlineData(4,0x30,".fpt",584)]
[Xunit.InlineData(6,0x8C,".dbt",1032)]
public void EachFormatWritesItsMemo(int format,int version,string extension,int offset){
// Offsets point at the second memo's text: 512-byte blocks put it in block 2 after an 8-byte
// prefix, at 1032; 64-byte blocks put it in block 9, at 576+8=584, since "red fruit" used block 8.
AppContext.ConversionSettings.OutputFormat=format;
string output=Convert("sample.xlsx","Fruit");
Equal(version,System.IO.File.ReadAllBytes(output)[0]);
Equal(new string('x',300),Text(output,extension,offset,300));
StartsWith("Pear |12.00|",Dump(output)[2]);
}
[Xunit.Fact]
public void UnreadableFilesAreRefused(){
string bad=Temp()+".xls";
System.IO.File.WriteAllText(bad,"no workbook");
Empty(new XlsToDbfConverter().GetSheetNames(bad,false));
Throws<WorkbookException>(()=>new XlsReader().Open(bad));
// Writing into the plain text file must make the conversion report failure.
Convert("sample.xlsx","Fruit",bad,false);
}
[Xunit.Fact]
public void WindowRunsEachJob(){
// BackgroundWorker posts progress and completion through this context, so the form's handlers run
// when Run pumps messages.
System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
MainForm form=new MainForm();
form.input.Text=System.IO.Path.GetFullPath("sample.xlsx");
Equal(new object[]{"Fruit","Other"},System.Linq.Enumerable.Cast<object>(form.sheets.Items));
Equal(System.IO.Path.GetFullPath("sample.dbf"),form.output.Text);
string output=form.output.Text=Temp();
// A header-only run writes no records, so Dump returns just the descriptor line.
Equal("0 records written to "+output,Run(form,true));
Single(Dump(output));
string said=null;
// The stub records the prompt and answers Cancel, which skips the existing file.
form.ask=(text,caption,buttons)=>{
said=text;
return System.Windows.Forms.DialogResult.Cancel;
};
StartsWith("Skipped",Run(form,false));
Equal(output+" exists. Yes: overwrite it, No: append to it, Cancel: skip.",said);
AppContext.ConversionSettings.ExistingFile=Conversion.ExistingFileAction.overwriteType;
Equal("3 records written to "+output,Run(form,false));
AppContext.ConversionSettings.ExistingFile=Conversion.ExistingFileAction.useType;
Run(form,false);
// Appending a second set of three records gives the descriptor line plus six records.
Equal(7,Dump(output).Count);
AppContext.ConversionSettings.ExistingFile=Conversion.ExistingFileAction.uniqueType;
EndsWith("_1.dbf",Run(form,false));
StartsWith("Stopped: ",Run(form,false,true));
form.input.Text="";
Run(form,false);
Equal("Choose an input workbook and a sheet.",said);
}
private static string Run(MainForm form,bool headerOnly,bool stop=false){
form.Start(headerOnly);
// The flag is set after Start because Start clears it.
form.converter.Stopped=stop;
// Pumping messages until the worker is idle lets the completion handler set the status before it
// is read.
while(form.worker.IsBusy){
System.Windows.Forms.Application.DoEvents();
}
return form.status.Text;
}
}
}
