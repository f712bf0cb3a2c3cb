/*
 * Detects a text file's encoding with the UtfUnknown charset detector and, if it is confident
 * enough, reads the file or rewrites it in another encoding. Each method takes a TxtTaskResult
 * whose path is FullFileNameWithoutExt joined directly to FileExt. Each reports back through
 * Success, Message, Encoding and Exception instead of throwing. ReadAllText calls DetectEncoding
 * first and reads only when that sets Success; ConvertEncoding runs its own detection.
 */
using System.Text;

using UtfUnknown;

namespace Gardavia.Text;

public static class TxtFileHelper
{
    public static void DetectEncoding(TxtTaskResult result, float confidence = 0.8f)
    {
        try
        {
            DetectionResult dResult = UtfUnknown.CharsetDetector.DetectFromFile(result.FullFileNameWithoutExt + result.FileExt);
            var detected = dResult.Detected;
            // A detection below the threshold sets only Message and returns, leaving Success and
            // Encoding as they were; with the default 0.8, a 0.75 guess is rejected.
            if (detected.Confidence < confidence) // tolerances (0.8f == 80% confidence the result is true)
            {
                result.Message = "错误:未能检测出文本编码格式: " + result.FullFileNameWithoutExt + result.FileExt;
                return;
            }
            result.Encoding = detected.Encoding;
            result.Success = true;
        }
        catch (Exception ex)
        {
            result.Success = false;
            result.Exception = ex;
        }
    }

    /// <summary>
    /// Returns an empty string whenever detection falls short or reading throws, so callers must
    /// check result.Success to tell an empty file from a failure.
    /// </summary>
    public static string ReadAllText(TxtTaskResult result, float confidence = 0.8f)
    {
        string text = string.Empty;
        try
        {
            DetectEncoding(result, confidence);
            if (result.Success)
            {
                text = File.ReadAllText(result.FullFileNameWithoutExt + result.FileExt, result.Encoding!);
            }
        }
        catch (Exception ex)
        {
            result.Success = false;
            result.Exception = ex;
        }
        return text;
    }

    /// <summary>
    /// 转码
    /// </summary>
    public static async Task ConvertEncoding(TxtTaskResult result, Encoding encoding, CancellationToken token, float confidence = 0.8f)
    {
        try
        {
            DetectionResult dResult = UtfUnknown.CharsetDetector.DetectFromFile(result.FullFileNameWithoutExt + result.FileExt);
            var detected = dResult.Detected;
            if (detected.Confidence < confidence) // tolerances (0.8f == 80% confidence the result is true)
            {
                result.Message = "错误:未能检测出文本编码格式,请手动转码: " + result.FullFileNameWithoutExt + result.FileExt;
                return;
            }
            // Names are compared ignoring case; a match means the file already uses the target
            // encoding, so nothing is written.
            if (detected.Encoding.EncodingName.Equals(encoding.EncodingName, StringComparison.OrdinalIgnoreCase))
            {
                result.Success = true;
                result.Message = "无需转码";
                return;
            }
            // The whole file is read into memory, then overwritten in place. A cancellation
            // exception is not caught and reaches the caller. Once the write has begun it is not
            // cancelled, so the file is never left cut short.
            string text = await File.ReadAllTextAsync(result.FullFileNameWithoutExt + result.FileExt, detected.Encoding, token);
            await File.WriteAllTextAsync(result.FullFileNameWithoutExt + result.FileExt, text, encoding);
            // A cancellation noticed only after the write leaves Success unset, even though the
            // file has already been rewritten.
            if (token.IsCancellationRequested)
                return;
            result.Success = true;
            result.Message = "转码成功";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            result.Success = false;
            result.Exception = ex;
        }
    }
}
