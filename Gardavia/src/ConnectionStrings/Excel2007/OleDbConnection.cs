namespace Gardavia.ConnectionStrings.Excel2007;
/// <summary>
/// Excel2007 OleDb连接参数
/// </summary>
public class OleDbConnection 
{ 

    /// <summary>
    /// {0} is the file path, {1} is HDR and {2} is IMEX. {3} is either empty or " Xml", which gives
    /// Excel 12.0 or Excel 12.0 Xml.
    /// </summary>
    static string ConnectionStringFormat { get; set; } = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0{3};HDR={1};IMEX={2}\"";
    /// <summary>
    /// 获取OleDb连接字符串
    /// </summary>
    /// <param name="dataSource">Excel文件路径</param>
    /// <returns></returns>
    public static string GetConnectionString(string dataSource)
    {
        // The defaults treat the first row as the header, use IMEX=0 and select plain Excel 12.0.
        return GetConnectionString(dataSource, "Yes", "0", false);
    }
    /// <summary>
    /// 获取OleDb连接字符串
    /// </summary>
    /// <param name="dataSource">Excel文件路径</param>
    /// <param name="HDR">值为Yes，代表Excel第一行为标题行，不传入查询条件时，默认返回第一行。
    /// 若值为No，则代表第一行不是标题行，不传入查询条件时，默认返回为F1,F2...</param>
    /// <param name="IMEX">值为0时为输出模式，数字类型返回null  值为1时为输入模式，将多字段的数据类型更改为文本类型</param>
    /// <returns></returns>
    public static string GetConnectionString(string dataSource, string HDR, string IMEX,bool IsXml = false)
    {
        return string.Format(ConnectionStringFormat, dataSource, HDR, IMEX,IsXml?" Xml":String.Empty);
    }
}
