/*
 * Strips a fixed scheme prefix from a URL string and reads only its first key=value pair into the
 * AID, SID or EID field. Parsing runs in the constructor, so the fields are set once the object
 * exists.
 */
using UnityEngine;
using System;



public class UrlSchemeCommand
{
    public string OriginalString;
    public string EdittedString;
    public string AID;
    public string SID;
    public string EID;
    
    
    public UrlSchemeCommand( string originalString)
    {
        OriginalString = originalString;
        ParseCommand();
    }
    
    void ParseCommand()
    {
        EdittedString = OriginalString.Replace("anicomic://?", string.Empty);
        Debug.Log("EdittedString : " + EdittedString);
        
        
        string[] s_command = EdittedString.Split('&')[ 0 ].Split('=');
        // A first pair without '=' leaves all three ids unset.
        if( s_command.Length < 2 )
        {
            return;
        }
        Debug.Log("s_command : " + s_command[ 0 ]);
        Debug.Log("s_command : " + s_command[ 1 ]);
        
        // AID
        if( s_command[ 0 ] == "aid" )
        {
            AID = s_command[ 1 ];  
        }
        
        // SID
        else if( s_command[ 0 ] == "sid" )
        {
            SID = s_command[ 1 ];
        }
        
        // EID
        else if( s_command[ 0 ] == "eid" )
        {
            EID = s_command[ 1 ];
        }
    }
    
    public void ClearCommand()
    {
        // This clears only the stored preference; the parsed fields on this object keep their
        // values.
        PrefData.SetString( SaveStringsOptions.URL_SchemeCommand, string.Empty );
    }
}
