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
    public CsvFileWriter(Stream stream) : base(stream, Encoding.UTF8)
    {
    }
    public CsvFileWriter(string filename) : base(filename)
    {
    }
    public async Task WriteRowAsync(CsvRow row)
    {
        StringBuilder builder = new StringBuilder();
        bool flag = true;
        foreach (string scopeValue in row)
        {
            if (!flag)
            {
                builder.Append(',');
            }
            try
            {
                if (!string.IsNullOrEmpty(scopeValue) && scopeValue.IndexOfAny(new[]
                {
                    '\"',
                    ',',
                    '\r',
                    '\n'
                }) != -1)
                {
                    builder.AppendFormat("\"{0}\"", scopeValue.Replace("\"", "\"\""));
                }
                else
                {
                    builder.Append(scopeValue);
                }
            }
            catch
            {
                builder.Append(scopeValue);
            }
            flag = false;
        }
        row.LineText = builder.ToString();
        await this.WriteLineAsync(row.LineText);
    }
}
