/*
 * Defines the contract the window and tests drive: public fields name the files and sheet, and
 * Open, then CreateHeaderOnly or ConvertData, then Close run on a BackgroundWorker, with
 * ProgressReport carrying progress to the UI.
 */
namespace XlsToDbf{
internal abstract class ConverterBase{
public string InputFile,OutputFile,SheetName;
public int LoadProgress;
/// <summary>
/// Volatile because the UI thread sets it while the worker thread reads it.
/// </summary>
public volatile bool Stopped;
public uint MaxRecords=uint.MaxValue;
public uint RecordCount;
public abstract string Version();
public abstract string Name();
public abstract string DisplayName();
public abstract System.Collections.Generic.List<string>GetSheetNames(string fileName,bool useOpenWorkbook);
public abstract bool Open(System.ComponentModel.BackgroundWorker worker);
public abstract bool Close();
public abstract string PassThroughName(string name);
public abstract bool CreateHeaderOnly(System.ComponentModel.BackgroundWorker worker);
public abstract bool ConvertData(System.ComponentModel.BackgroundWorker worker);
protected static bool TryParseNumber(string text,out double number){
return double.TryParse(text,out number);
}
}
internal enum ProgressKind{
/// <summary>
/// The order matches MainForm's message table, which is indexed by this value.
/// </summary>
excelFileType,dataLoadedType,writingType,finishedType,doneType
}
internal class ProgressReport{
public readonly ProgressKind Kind;
public readonly int Percent;
public readonly string FileName,Text;
public ProgressReport(ProgressKind kind,int percent,string fileName,string text){
Kind=kind;
Percent=percent;
FileName=fileName;
Text=text;
}
}
}
