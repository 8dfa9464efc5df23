/*
 * Stack of XMLNode over ArrayList: Push appends and returns the count; Pop takes the last item.
 */
using System.Collections;
using System.Collections.Generic;

public class XMLNodeList : ArrayList {

	public XMLNodeList() {

	}

	public XMLNode Pop(){
		XMLNode xdlOut = null;
		xdlOut = (XMLNode)this [this.Count-1];
		this.Remove (xdlOut);
		return xdlOut;
	}

	public int Push(XMLNode item){
		this.Add (item);
		return this.Count;
	}
}
