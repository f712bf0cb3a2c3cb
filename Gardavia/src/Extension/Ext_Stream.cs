/*
 * Copies a whole stream into the file at path, replacing any existing file, and leaves the stream
 * positioned at its start.
 */
namespace Gardavia.Extension;
public static class Ext_Stream
{
    /// <summary>
    /// 将流保存到文件中
    /// </summary>
    /// <param name="me">流</param>
    /// <param name="path">路径</param>
    public static void SaveToFile(this Stream me, string path)
    {
        // Needs a seekable stream whose Length fits in one array.
        var bytes = new byte[me.Length];
        //设置当前流的位置
        me.Seek(0, SeekOrigin.Begin);
        //将流读入到字节数组中
        me.ReadExactly(bytes);
        //设置当前流的位置
        me.Seek(0, SeekOrigin.Begin);
        using FileStream fs = new(path, FileMode.Create);
        using BinaryWriter w = new(fs);
        //把字节数组写入文件
        w.Write(bytes);
    }
}
