/*
 * Holds the conversion options in one shared static instance, edited through the window's property
 * grid and replaced by the tests, together with value helpers, field sizing rules and table
 * limits.
 */
namespace XlsToDbf{
internal static class AppContext{
public static ConversionSettings ConversionSettings=new ConversionSettings();
}
internal class ConversionSettings{
public bool FirstRowHasNames{get;set;}=true;
public bool UpperCaseNames{get;set;}
public int StartRow{get;set;}
public int DecimalPlaces{get;set;}
public bool AllAsText{get;set;}
public string[]ColumnTypes{get;set;}
public string[]FieldOverrides{get;set;}=new string[0];
public int OutputFormat{get;set;}
public int TableFlags{get;set;}
public int LanguageDriver{get;set;}=3;
public int CodePage{get;set;}=1252;
public int DateFormat{get;set;}
public string[]Replacements{get;set;}=new string[0];
public bool Trim{get;set;}
public Conversion.ExistingFileAction ExistingFile{get;set;}=Conversion.ExistingFileAction.askType;
public System.Text.Encoding GetEncoding(int codePage){
return System.Text.Encoding.GetEncoding(codePage);
}
public string FormatBool(bool value){
return value?"T":"F";
}
public string ApplyReplacements(string value){
// Each entry splits at its first '=' into search and replacement text, applied in order; entries
// lacking '=' or starting with it are skipped, so "n/a=" deletes every "n/a".
foreach(string pair in Replacements){
int equals=pair.IndexOf('=');
if(equals>0){
value=value.Replace(pair.Substring(0,equals),pair.Substring(equals+1));
}
}
return value;
}
public string ApplyTrimming(string value){
return Trim?value.Trim():value;
}
}
internal static class FieldSizing{
public const int CacheRows=1024,CacheColumns=256;
public static int NumberWidth(double number){
// A minus sign counts as one character, plus the integer digits: -12.7 truncates to 12, giving
// 1+2=3.
return(number<0?1:0)+System.Math.Truncate(System.Math.Abs(number)).ToString("0",System.Globalization.CultureInfo.InvariantCulture).Length;
}
public static int DecimalsForFormat(int format){
// Listed format indexes give 0 decimals, 48 gives 1, and any other index gives 2.
switch(format){
case 1:case 3:case 5:case 6:case 9:case 37:case 38:case 41:case 42:
return 0;
case 48:
return 1;
}
return 2;
}
}
internal static class DbfDefaults{
public const int MaxFields=2048,MaxRecordLength=65535;
}
}
