using System.IO;
public class CsvFileReader : StreamReader
{
    // Methods
    public CsvFileReader(Stream stream) : base(stream)
    {
    }
    public CsvFileReader(string filename) : base(filename)
    {
    }
    public bool ReadRow(CsvRow row)
    {
        row.LineText = this.ReadLine();
        while (row.LineText != null && row.LineText.Length == 0)
        {
            row.LineText = this.ReadLine();
        }
        if (row.LineText == null)
        {
            return false;
        }
        if (string.IsNullOrEmpty(row.LineText))
        {
            return false;
        }
        int num = 0;
        int num2 = 0;
        while (num < row.LineText.Length)
        {
            string data;
            int startIndex;
            if (row.LineText[num] == '"')
            {
                num++;
                int num3 = num;
                while (num < row.LineText.Length)
                {
                    if (row.LineText[num] == '"')
                    {
                        num++;
                        if ((num >= row.LineText.Length) || (row.LineText[num] != '"'))
                        {
                            num--;
                            break;
                        }
                    }
                    num++;
                }
                data = row.LineText.Substring(num3, num - num3);
                data = data.Replace("\"\"", "\"");
            }
            else
            {
                startIndex = num;
                while ((num < row.LineText.Length) && (row.LineText[num] != ','))
                {
                    num++;
                }
                data = row.LineText.Substring(startIndex, num - startIndex);
            }
            if (num2 < row.Count)
            {
                row[num2] = data;
            }
            else
            {
                row.Add(data);
            }
            num2++;
            while ((num < row.LineText.Length) && (row.LineText[num] != ','))
            {
                num++;
            }
            if (num < row.LineText.Length)
            {
                num++;
            }
        }
        while (row.Count > num2)
        {
            row.RemoveAt(num2);
        }
        return (row.Count > 0);
    }
}
