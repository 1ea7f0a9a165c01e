/*
 * ScriptableObject asset holding a list of rows, each made of m_key, m_cn and m_en strings.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class ExcelData : ScriptableObject
{
    public List<ExcelItem> excelItem;
}

[Serializable]
public class ExcelItem
{
    public string m_key;
    public string m_cn;
    public string m_en;
}
