/*
 * Parses comma-separated text one line at a time into a reusable CsvRow. ReadRow skips blank lines
 * and splits the line into values, honouring double-quoted fields in which a doubled quote stands
 * for one quote. The caller passes the same row object on each call: existing entries are
 * overwritten, extra ones are added, and leftovers from a longer earlier line are removed. ReadRow
 * returns false once the stream has no more lines.
 */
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
        // The raw line is kept on the row, so callers can still see the text the values came from.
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
        int position = 0;
        int column = 0;
        // Each pass reads one value and then steps past the comma after it. A line ending in a
        // comma therefore gives no empty final value.
        while (position < row.LineText.Length)
        {
            string data;
            int startIndex;
            if (row.LineText[position] == '"')
            {
                position++;
                int valueStart = position;
                while (position < row.LineText.Length)
                {
                    if (row.LineText[position] == '"')
                    {
                        position++;
                        // A doubled quote is an escaped quote, so scanning goes on. A single
                        // quote, or a quote at the end of the line, closes the field. Stepping
                        // back leaves position on the closing quote, so it is not part of the
                        // value.
                        if ((position >= row.LineText.Length) || (row.LineText[position] != '"'))
                        {
                            position--;
                            break;
                        }
                    }
                    position++;
                }
                // If the closing quote never comes, the value runs to the end of the line. For
                // example, "b ""c""" becomes b "c" once the doubled quotes are collapsed.
                data = row.LineText.Substring(valueStart, position - valueStart);
                data = data.Replace("\"\"", "\"");
            }
            else
            {
                startIndex = position;
                while ((position < row.LineText.Length) && (row.LineText[position] != ','))
                {
                    position++;
                }
                data = row.LineText.Substring(startIndex, position - startIndex);
            }
            // Slots from the previous call are reused before the list grows.
            if (column < row.Count)
            {
                row[column] = data;
            }
            else
            {
                row.Add(data);
            }
            column++;
            // After a quoted value, any text before the next comma is dropped, so "ab"x gives ab.
            while ((position < row.LineText.Length) && (row.LineText[position] != ','))
            {
                position++;
            }
            if (position < row.LineText.Length)
            {
                position++;
            }
        }
        while (row.Count > column)
        {
            row.RemoveAt(column);
        }
        // A non-empty line always yields at least one value, so this is true whenever a line was
        // read.
        return (row.Count > 0);
    }
}
