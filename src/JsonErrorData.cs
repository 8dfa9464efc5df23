/*
 * Serializable data holders for an error's status and message and for description text, plus a
 * per-language description fragment whose GetSelectionString turns its language code into a
 * three-letter selection code.
 */
using System;


[Serializable]
public class JsonErrorData
{
    public string Status;
    public string Message;
}


[Serializable]
public class DescriptionObject
{
    public string Description;
    public string ShortDescription;
}

[Serializable]
public class AuthorDescriptionFragment
{
    public bool isMain;
    public string Language;
    public string Description;
    public string ShortDescription;

    public string GetSelectionString()
    {
        var selectStr = string.Empty;
        
        // Matching is exact and case-sensitive, so "en-us" yields "ENG" but "en-US" falls through
        // to the default.
        switch(Language)
        {
        case "zh-cn" :  // 簡體中文
            selectStr = "CHS";
            break;
            
        case "zh-tw" :  // 繁體中文
            selectStr = "CHT";
            break;

        case "ja-jp" :  // 日文
            selectStr = "JPN";
            break;

        case "ko-kr" :  // 韓文
            selectStr = "KOR";
            break;

        case "th-th" :  // 泰文
            selectStr = "THA";
            break;

        case "en-us" :  // 英文
            selectStr = "ENG";
            break;

        case "fr-fr" :  // 法文
            selectStr = "FRA";
            break;

        // A null or unlisted Language also lands here, so callers get an empty string rather than
        // null.
        default :   // 其他語系
            selectStr = string.Empty;
            break;
        }

        return selectStr;
    }
}
