/*
 * Adds CSV fields to the text-file result: whether the CSV was read, the failing column, and a
 * companion file path and extension.
 */
namespace Gardavia.Text;

public class CsvTaskResult : TxtTaskResult
{
    public string? FullFileNameWithoutExt_Pb { get; set; }
    public string PbExt { get; set; } = ".bytes";
    public bool HadReadCsv { get; set; }
    /// <summary>
    /// 错误列(从0开始)
    /// </summary>
    public int ErrorCol { get; set; }
    public string ErrorColName { get; set; }
}
