/*
 * Holds one text file's path, split into full name without extension plus extension, and what
 * reading found: encoding, line count, error line.
 */
using System.Text;

using Gardavia.Tasking;

namespace Gardavia.Text;

public class TxtTaskResult : TaskResult
{
    /// <summary>
    /// 完全限定名(不含后缀名)
    /// </summary>
    public string? FullFileNameWithoutExt { get; set; }
    public string FileNameWithoutExt { get; set; }
    public string FileExt { get; set; } = string.Empty;
    public Encoding? Encoding { get; set; }
    public int LineCount { get; set; }
    public int ErrorLine { get; set; }
}
