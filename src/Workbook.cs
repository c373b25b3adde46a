/*
 * Reads every sheet of a binary or Open XML workbook into memory through ExcelDataReader, keeping
 * each cell's value and number format index. Worksheet gives typed access in which cells past a
 * row's end read as empty. Workbook wraps any read failure in WorkbookException with the file
 * name. XlsReader and XlsxReader only choose which reader factory to use.
 */
namespace XlsToDbf{
internal enum CellType{
wasNumericType,wasTextType,wasBoolType,wasEmptyType,wasDateNumType,wasDateStrType
}
internal class WorkbookException:System.Exception{
public WorkbookException(string message,System.Exception inner):base(message,inner){
}
}
internal class Cell{
public readonly object Value;
private readonly int format;
public readonly bool Date;
public Cell(object value,int format){
this.format=format;
// Dates become OLE Automation serial numbers with Date set, so 15 January 2024 is stored as
// 45306.0.
Date=value is System.DateTime;
Value=Date?((System.DateTime)value).ToOADate():value;
}
public int FormatIndex(){
return format;
}
}
internal class Worksheet{
private readonly string name;
private int columns;
private readonly System.Collections.Generic.List<Cell[]>rows;
public Worksheet(string name,int capacity){
this.name=name;
rows=new System.Collections.Generic.List<Cell[]>(capacity);
}
internal void Add(Cell[]row){
rows.Add(row);
// Rows can differ in length, so the column count is the widest row seen.
columns=System.Math.Max(columns,row.Length);
}
public string Name(){
return name;
}
public int RowCount(){
return rows.Count;
}
public int ColumnCount(){
return columns;
}
public Cell GetCell(int row,int col){
return row<rows.Count&&col<rows[row].Length?rows[row][col]:new Cell(null,0);
}
public CellType GetCellType(int row,int col){
object value=GetCell(row,col).Value;
// Dates report as numeric here; IsDate tells them apart.
return value is null?CellType.wasEmptyType:value is string?CellType.wasTextType:value is bool?CellType.wasBoolType:CellType.wasNumericType;
}
public string GetText(int row,int col){
return System.Convert.ToString(GetCell(row,col).Value)??"";
}
public double GetNumber(int row,int col){
object value=GetCell(row,col).Value;
// Text and empty cells read as 0, and booleans read as 1 or 0.
return value is string||value is null?0.0:System.Convert.ToDouble(value);
}
public bool GetBool(int row,int col){
return GetCell(row,col).Value is bool value&&value;
}
public bool IsDate(int row,int col){
return GetCell(row,col).Date;
}
}
internal abstract class Workbook{
private readonly System.Collections.Generic.List<Worksheet>sheets=new System.Collections.Generic.List<Worksheet>();
private int cacheRows;
protected abstract ExcelDataReader.IExcelDataReader CreateReader(System.IO.Stream stream);
public void SetCacheSizes(int rows,int columns){
// The row count becomes the initial capacity of each sheet's row list.
cacheRows=rows;
}
public void Open(string file){
sheets.Clear();
try{
// Read-write sharing lets a workbook still be read while another program has it open.
using(System.IO.FileStream stream=System.IO.File.Open(file,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.ReadWrite)){
using(ExcelDataReader.IExcelDataReader reader=CreateReader(stream)){
// Each result set of the reader is one sheet, read row by row.
do{
Worksheet sheet=new Worksheet(reader.Name,cacheRows);
while(reader.Read()){
Cell[]row=new Cell[reader.FieldCount];
for(int col=0;col<row.Length;col++){
row[col]=new Cell(reader.GetValue(col),reader.GetNumberFormatIndex(col));
}
sheet.Add(row);
}
sheets.Add(sheet);
}while(reader.NextResult());
}
}
}catch(System.Exception error){
throw new WorkbookException(file+": "+error.Message,error);
}
}
public void OpenWithTempFile(string file,string temp){
try{
// The copy is deleted even when opening it fails.
System.IO.File.Copy(file,temp,true);
Open(temp);
}finally{
System.IO.File.Delete(temp);
}
}
public int SheetCount(){
return sheets.Count;
}
public Worksheet GetSheet(int index){
return sheets[index];
}
public void DecodeDate(double serial,ref int year,ref int month,ref int day,ref int hour,ref int minute,ref int second,ref int millisecond){
System.DateTime date;
try{
date=System.DateTime.FromOADate(serial);
}catch(System.ArgumentException error){
throw new WorkbookException(error.Message,error);
}
year=date.Year;
month=date.Month;
day=date.Day;
hour=date.Hour;
minute=date.Minute;
second=date.Second;
millisecond=date.Millisecond;
}
}
internal class XlsReader:Workbook{
protected override ExcelDataReader.IExcelDataReader CreateReader(System.IO.Stream stream){
return ExcelDataReader.ExcelReaderFactory.CreateBinaryReader(stream);
}
}
internal class XlsxReader:Workbook{
protected override ExcelDataReader.IExcelDataReader CreateReader(System.IO.Stream stream){
return ExcelDataReader.ExcelReaderFactory.CreateOpenXmlReader(stream);
}
}
}
