/*
 * CsvRow is a list of field values that also carries the text of its line. CsvFileWriter turns a
 * row into one CSV line: values are joined with commas, and any value holding a quote, comma, CR
 * or LF is wrapped in quotes with its inner quotes doubled. The produced text is stored back on
 * the row before it is written.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
public class CsvRow : List<string>
{
    public string LineText
    {
        get;
        set;
    }
}
public class CsvFileWriter : StreamWriter
{
    /// <summary>
    /// The stream overload writes UTF-8 explicitly. The filename overload uses StreamWriter's
    /// default encoding.
    /// </summary>
    public CsvFileWriter(Stream stream) : base(stream, Encoding.UTF8)
    {
    }
    public CsvFileWriter(string filename) : base(filename)
    {
    }
    public async Task WriteRowAsync(CsvRow row)
    {
        StringBuilder builder = new StringBuilder();
        bool firstValue = true;
        foreach (string value in row)
        {
            if (!firstValue)
            {
                builder.Append(',');
            }
            try
            {
                // Null and empty values skip the quoting check and append nothing, so they come
                // out as empty fields. For example, say "hi", ok becomes "say ""hi"", ok".
                if (!string.IsNullOrEmpty(value) && value.IndexOfAny(new[]
                {
                    '\"',
                    ',',
                    '\r',
                    '\n'
                }) != -1)
                {
                    builder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
                }
                else
                {
                    builder.Append(value);
                }
            }
            catch
            {
                // If quoting fails, the raw value is written unquoted.
                builder.Append(value);
            }
            firstValue = false;
        }
        row.LineText = builder.ToString();
        await this.WriteLineAsync(row.LineText);
    }
}
