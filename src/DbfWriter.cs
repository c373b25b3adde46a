/*
 * Writes and appends dBase-style tables with optional memo files. A caller sets the format and
 * fields, then CreateFile or Open readies a table; each row is built by NewRecord, filled by
 * SetField and written by AppendRecord, and Close finishes both files. fileType picks the header
 * layout, version byte, memo block size and memo extension, while the fields list and its byte
 * offsets drive both the header and every record.
 */
namespace XlsToDbf{
internal class DbfWriter{
private class Field{
public string Name;
public char Type;
public int Width,Decimals,Offset;
}
private readonly System.Collections.Generic.List<Field>fields=new System.Collections.Generic.List<Field>();
/// <summary>
/// recordLength starts at 1 because byte 0 of each record is the deletion flag.
/// </summary>
private int fileType,tableFlags,languageDriver,recordLength=1,headerLength;
private int maxFields=DbfDefaults.MaxFields,maxRecordLength=DbfDefaults.MaxRecordLength;
private System.Text.Encoding encoding=System.Text.Encoding.Default;
private System.IO.FileStream table,memo;
private uint count;
private long nextBlock;
private byte[]record;
public bool Initialize(){
fields.Clear();
recordLength=1;
count=0;
return true;
}
public void Configure(int maxFields,int maxRecordLength){
this.maxFields=maxFields;
this.maxRecordLength=maxRecordLength;
}
public void SetFormat(int fileType,int tableFlags,int languageDriver){
this.fileType=fileType;
this.tableFlags=tableFlags;
this.languageDriver=languageDriver;
}
public bool SetCharConversion(string mode){
return mode=="asis";
}
public void SetEncoding(System.Text.Encoding encoding){
this.encoding=encoding;
}
public void AddField(string name,char type,int width){
AddNumericField(name,type,width,0);
}
public void AddNumericField(string name,char type,int width,int decimals){
type=char.ToUpperInvariant(type);
// Widths are forced by type: dates take 8, logicals 1, memos 4 binary bytes in formats 3 and 4 or
// 10 digits otherwise, and character fields at most 255.
width=type=='D'?8:type=='L'?1:type=='M'?(Visual()?4:10):type=='C'?System.Math.Min(width,255):width;
// Offsets run back to back after the flag byte, and decimals are kept only for N and F.
fields.Add(new Field{Name=name,Type=type,Width=width,Decimals=type=='N'||type=='F'?decimals:0,Offset=recordLength});
recordLength+=width;
}
public char FieldType(int col){
return col<fields.Count?fields[col].Type:(char)0;
}
private bool Memo(){
return fields.Exists(field=>field.Type=='M');
}
private bool Fox(){
return fileType>=2&&fileType<=4;
}
private bool Visual(){
return fileType==3||fileType==4;
}
private int BlockSize(){
return Fox()?64:512;
}
private string MemoPath(string path){
return System.IO.Path.ChangeExtension(path,Fox()?".fpt":".dbt");
}
private int VersionByte(){
switch(fileType){
case 3:return 0x30;
case 4:return 0x31;
case 7:return Memo()?0x8C:0x04;
}
return!(Memo())?0x03:fileType==0?0x83:fileType==1?0x8B:0xF5;
}
/// <summary>
/// Stores the low size bytes least significant first, or reversed when big is set: 0x0102 in two
/// bytes becomes 02 01, or 01 02 big-endian.
/// </summary>
private static void Put(byte[]buffer,int at,long value,int size,bool big=false){
for(int index=0;index<size;index++){
buffer[at+(big?size-1-index:index)]=(byte)(value>>(8*index));
}
}
private static long Get(byte[]buffer,int at,int size,bool big=false){
long value=0;
for(int index=0;index<size;index++){
value|=(long)buffer[at+(big?size-1-index:index)]<<(8*index);
}
return value;
}
private void Stamp(byte[]header){
System.DateTime today=System.DateTime.Today;
header[1]=(byte)(today.Year-1900);
header[2]=(byte)today.Month;
header[3]=(byte)today.Day;
Put(header,4,count,4);
}
public bool CreateFile(string path){
// Format 7 uses 48-byte descriptors from byte 68 with 32-byte names, and the others use 32-byte
// descriptors from byte 32 with 11-byte names; three fields in format 0 give 32+96+1=129, the 1
// being the 0x0D terminator.
int start=fileType==7?68:32,size=fileType==7?48:32,name=fileType==7?32:11;
headerLength=start+size*fields.Count+1+(Visual()?263:0);
if(headerLength>ushort.MaxValue||recordLength>ushort.MaxValue){
return false;
}
// The extra byte holds the 0x1A end marker, so a table with no records still ends with it.
byte[]header=new byte[headerLength+1];
header[0]=(byte)VersionByte();
Stamp(header);
Put(header,8,headerLength,2);
Put(header,10,recordLength,2);
header[28]=(byte)(tableFlags|(Visual()&&Memo()?2:0));
header[29]=(byte)languageDriver;
for(int index=0;index<fields.Count;index++){
int at=start+size*index;
byte[]text=System.Text.Encoding.ASCII.GetBytes(fields[index].Name);
System.Array.Copy(text,0,header,at,System.Math.Min(text.Length,name-1));
header[at+name]=(byte)fields[index].Type;
// The other layouts store the field offset at slot byte 12, which moves width and decimals to
// bytes 16 and 17.
if(fileType!=7){
Put(header,at+12,fields[index].Offset,4);
at+=4;
}
header[at+name+1]=(byte)fields[index].Width;
header[at+name+2]=(byte)fields[index].Decimals;
}
header[start+size*fields.Count]=0x0D;
header[headerLength]=0x1A;
System.IO.File.WriteAllBytes(path,header);
if(Memo()){
// The 512-byte memo header takes blocks 0 to 7 when blocks are 64 bytes, or block 0 when they are
// 512.
nextBlock=512/BlockSize();
System.IO.File.WriteAllBytes(MemoPath(path),MemoHeader());
}
return true;
}
private byte[]MemoHeader(){
byte[]header=new byte[512];
Put(header,0,nextBlock,4,Fox());
if(Fox()){
Put(header,6,64,2,true);
}
else if(fileType!=0){
Put(header,20,512,2);
}
return header;
}
public bool Open(string path){
bool opened=false;
table=System.IO.File.Open(path,System.IO.FileMode.Open,System.IO.FileAccess.ReadWrite);
try{
opened=Load(path);
}finally{
if(!(opened)){
table.Dispose();
table=null;
}
}
return opened;
}
private bool Load(string path){
byte[]header=new byte[32];
if(table.Read(header,0,32)<32){
return false;
}
// An unknown version byte gives index -1, and the table is refused.
fileType=header[0]==3?0:header[0]==4?7:System.Array.IndexOf(new int[]{0x83,0x8B,0xF5,0x30,0x31,-1,-1,0x8C},(int)header[0]);
headerLength=(int)Get(header,8,2);
if(fileType<0||headerLength<33){
return false;
}
Initialize();
count=(uint)Get(header,4,4);
int start=fileType==7?68:32,size=fileType==7?48:32,name=fileType==7?32:11;
header=new byte[headerLength];
table.Position=0;
table.Read(header,0,headerLength);
// Re-adding each descriptor through AddNumericField reapplies the width rules and rebuilds the
// offsets.
for(int at=start;at+size<headerLength&&header[at]!=0x0D;at+=size){
AddNumericField(System.Text.Encoding.ASCII.GetString(header,at,name).TrimEnd('\0'),(char)header[at+name],header[at+name+(fileType==7?1:5)],header[at+name+(fileType==7?2:6)]);
}
if(fields.Count>maxFields||recordLength>maxRecordLength){
return false;
}
// The next append overwrites the old end marker.
table.Position=headerLength+(long)count*recordLength;
if(Memo()){
memo=System.IO.File.Open(MemoPath(path),System.IO.FileMode.Open,System.IO.FileAccess.ReadWrite);
memo.Read(header,0,4);
nextBlock=Get(header,0,4,Fox());
}
return true;
}
public void NewRecord(){
record=System.Text.Encoding.ASCII.GetBytes(new string(' ',recordLength));
foreach(Field field in fields){
if(field.Type=='M'&&Visual()){
Put(record,field.Offset,0,4);
}
}
}
public void SetField(int col,string text,double number){
if(col>=fields.Count){
return;
}
Field field=fields[col];
string value=text;
switch(field.Type){
case 'N':
case 'F':
value=number.ToString("F"+field.Decimals,System.Globalization.CultureInfo.InvariantCulture);
// Values that are too wide become asterisks: 123.456 in width 5 with 2 decimals formats as 123.46,
// six characters, so ***** is stored.
value=value.Length>field.Width?new string('*',field.Width):value.PadLeft(field.Width);
break;
case 'L':
value=text.Length>0?text.Substring(0,1).ToUpper():" ";
break;
case 'M':
// Empty memo text leaves the field blank; otherwise the block number goes in as 4 binary bytes for
// formats 3 and 4, or as right-aligned digits.
if(text.Length==0){
return;
}
long block=WriteMemo(text);
if(Visual()){
Put(record,field.Offset,block,4);
return;
}
value=block.ToString().PadLeft(field.Width);
break;
}
byte[]bytes=encoding.GetBytes(value);
System.Array.Copy(bytes,0,record,field.Offset,System.Math.Min(bytes.Length,field.Width));
}
private long WriteMemo(string text){
byte[]data=encoding.GetBytes(text);
int size=BlockSize(),prefix=fileType==0?0:8;
// Rounds the text plus its prefix, or plus two end markers in format 0, up to whole blocks: 300
// bytes need 302, one 512-byte block, or 308, five 64-byte blocks.
byte[]block=new byte[(data.Length+System.Math.Max(prefix,2)+size-1)/size*size];
if(Fox()){
Put(block,0,1,4,true);
Put(block,4,data.Length,4,true);
}
else if(fileType!=0){
Put(block,0,0x0008FFFF,4);
Put(block,4,data.Length+8,4);
}
else{
block[data.Length]=0x1A;
block[data.Length+1]=0x1A;
}
System.Array.Copy(data,0,block,prefix,data.Length);
memo.Position=nextBlock*size;
memo.Write(block,0,block.Length);
long first=nextBlock;
nextBlock+=block.Length/size;
return first;
}
public void AppendRecord(bool deleted){
record[0]=(byte)(deleted?'*':' ');
table.Write(record,0,record.Length);
count++;
}
public void Close(){
// Writes the end marker and cuts off anything beyond it, then rewrites the date and record count
// in header bytes 1 to 7 and the memo's next free block.
table.WriteByte(0x1A);
table.SetLength(table.Position);
byte[]header=new byte[8];
Stamp(header);
table.Position=1;
table.Write(header,1,7);
table.Dispose();
table=null;
if(memo!=null){
memo.Position=0;
memo.Write(MemoHeader(),0,4);
memo.Dispose();
memo=null;
}
}
}
}
