/*
 * Parses tab-separated text assets into lists of DataDictionary rows, stored under a data name,
 * with the first line giving the column names.
 */
using System.Collections.Generic;
using UnityEngine;

public class Util_CSV
{
    public Dictionary<string, List<DataDictionary>> m_data;

    public void LoadCSV(string dataName, TextAsset textAsset)
    {
        if (m_data == null)
        {
            m_data = new Dictionary<string, List<DataDictionary>>();
        }

        // Lines are split only on CRLF. Header cell 0 is never used, because each row's first
        // column is stored as "name".
        string[] lineArray = textAsset.text.Split(new string[1] {"\r\n"}, System.StringSplitOptions.None);
        string[] header = lineArray[0].Split('\t');
        // Setting the header line to null makes the row loop skip it.
        lineArray[0] = null;
        for(int i = 1; i < header.Length;++i)
        {
            header[i] = header[i].Trim();
        }

        List<DataDictionary> dataList = new List<DataDictionary>();
        foreach(string line in lineArray)
        {
            // Lines that start with # or a quoted # are comments, and rows with an empty first
            // cell are skipped.
            if(line != null && line.StartsWith("#") == false && line.StartsWith("\"#") == false)
            {
                string[] words = line.Split('\t');
                if(words.Length > 0 && words[0].Length > 0)
                {
                    DataDictionary newDataDictionary = new DataDictionary();
                    newDataDictionary.SetValue("name", words[0]);
                    for(int i = 1; i < words.Length;++i)
                    {
                        newDataDictionary.SetValue(header[i], words[i]);
                    }
                    dataList.Add(newDataDictionary);
                }
            }
        }
        // Dictionary.Add throws if the same dataName is loaded twice.
        m_data.Add(dataName, dataList);
    }
}
