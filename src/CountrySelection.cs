/*
 * Country picker whose buttons already sit under ContainRect. Start labels child i with entry i of
 * CountryName and stores its code in the button, pairing them by position. Selecting a button
 * fades the other buttons to half opacity, makes the chosen one opaque and records its code in
 * CurCountry. It then passes the code to CountryReciever through SendMessage and hides the picker.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class CountrySelection : MonoBehaviour {

	/// <summary>
	/// Two-letter code of the last selected country, taken from the button's BtnString.
	/// </summary>
	public string CurCountry;
	/// <summary>
	/// Filled in Start in child order; SelectButton compares against these references.
	/// </summary>
	public List<ButtonBase> Btns;
	public List<string> Countries;
	/// <summary>
	/// Each entry is "Display name:Code" and pairs with the child of the same index. ContainRect
	/// must not have more children than entries, or Start indexes past the list.
	/// </summary>
	public List<string> CountryName = new List<string>() {
		"Albania:AL",
		"Algeria:DZ",
		"Angola:AO",
		"Anguilla:AI",
		"Antigua and Barbuda:AG",
		"Argentina:AR",
		"Armenia:AM",
		"Australia:AU",
		"Austria:AT",
		"Azerbaijan:AZ",
		"Bahamas:BS",
		"Bahrain:BH",
		"Barbados:BB",
		"Belarus:BY",
		"Belgium:BE",
		"Belize:BZ",
		"Benin:BJ",
		"Bermuda:BM",
		"Bhutan:BT",
		"Bolivia:BO",
		"Botswana:BW",
		"Brazil:BR",
		"BVI:VG",
		"Brunei:BN",
		"Bulgaria:BG",
		"Burkina Faso:BF",
		"Cambodia:KH",
		"Canada:CA",
		"Cape Verde:CV",
		"Cayman Islands:KY",
		"Chad:TD",
		"Chile:CL",
		"China:CN",
		"Colombia:CO",
		"Congo:CG",
		"Costa Rica:CR",
		"Croatia:HR",
		"Cyprus:CY",
		"Czech Republic:CZ",
		"Denmark:DK",
		"Dominica:DM",
		"Dominican Republic:DO",
		"Ecuador:EC",
		"Egypt:EG",
		"El Salvador:SV",
		"Estonia:EE",
		"Fiji:FJ",
		"Finland:FI",
		"France:FR",
		"Gambia:GM",
		"Germany:DE",
		"Ghana:GH",
		"Greece:GR",
		"Grenada:GD",
		"Guatemala:GT",
		"Guinea-Bissau:GW",
		"Guyana:GY",
		"Honduras:HN",
		"Hong Kong:HK",
		"Hungary:HU",
		"Iceland:IS",
		"India:IN",
		"Indonesia:ID",
		"Ireland:IE",
		"Israel:IL",
		"Italy:IT",
		"Jamaica:JM",
		"Japan:JP",
		"Jordan:JO",
		"Kazakhstan:KZ",
		"Kenya:KE",
		"Kuwait:KW",
		"Kyrgyzstan:KG",
		"Laos:LA",
		"Latvia:LV",
		"Lebanon:LB",
		"Liberia:LR",
		"Lithuania:LT",
		"Luxembourg:LU",
		"Macau:MO",
		"Macedonia:MK",
		"Madagascar:MG",
		"Malawi:MW",
		"Malaysia:MY",
		"Mali:ML",
		"Malta:MT",
		"Mauritania:MR",
		"Mauritius:MU",
		"Mexico:MX",
		"Micronesia:FM",
		"Moldova:MD",
		"Mongolia:MN",
		"Montserrat:MS",
		"Mozambique:MZ",
		"Namibia:NA",
		"Nepal:NP",
		"Netherlands:NL",
		"New Zealand:NZ",
		"Nicaragua:NI",
		"Niger:NE",
		"Nigeria:NG",
		"Norway:NO",
		"Oman:OM",
		"Pakistan:PK",
		"Palau:PW",
		"Panama:PA",
		"Papua New Guinea:PG",
		"Paraguay:PY",
		"Peru:PE",
		"Philippines:PH",
		"Poland:PL",
		"Portugal:PT",
		"Qatar:QA",
		"Romania:RO",
		"Russia:RU",
		"Sao Tome and Principe:ST",
		"Saudi Arabia:SA",
		"Senegal:SN",
		"Seychelles:SC",
		"Sierra Leone:SL",
		"Singapore:SG",
		"Slovakia:SK",
		"Slovenia:SI",
		"Solomon Islands:SB",
		"South Africa:ZA",
		"South Korea:KR",
		"Spain:ES",
		"Sri Lanka:LK",
		"St. Kitts and Nevis:KN",
		"St. Lucia:LC",
		"St. Vincent and The Grenadines:VC",
		"Suriname:SR",
		"Swaziland:SZ",
		"Sweden:SE",
		"Switzerland:CH",
		"Taiwan:TW",
		"Tajikistan:TJ",
		"Tanzania:TZ",
		"Thailand:TH",
		"Trinidad and Tobago:TT",
		"Tunisia:TN",
		"Turkey:TR",
		"Turkmenistan:TM",
		"Turks and Caicos:TC",
		"Uganda:UG",
		"Ukraine:UA",
		"United Arab Emirates:AE",
		"United Kingdom:GB",
		"United States:US",
		"Uruguay:UY",
		"Uzbekistan:UZ",
		"Venezuela:VE",
		"Vietnam:VN",
		"Yemen:YE",
		"Zimbabwe:ZW"
	};

	/// <summary>
	/// Must hold a method GetCountryFromSelection taking the code string; null skips the
	/// notification.
	/// </summary>
	public GameObject CountryReciever;
	public ButtonBase BtnPrefab;
	public RectTransform ContainRect;
	// Use this for initialization
	void Start () {
		// Index 1 gives the second child the label "Algeria" and the BtnString "DZ".
		for(int i = 0 ; i < ContainRect.childCount ; i++){
			ButtonBase tmpbtn = ContainRect.GetChild(i).GetComponent<ButtonBase>();
			// Splitting on ':' relies on display names containing no colon.
			tmpbtn.Txt.text = CountryName[i].Split(':')[0];
			tmpbtn.BtnString = CountryName[i].Split(':')[1];
			Btns.Add(tmpbtn);
		}
	}

	/// <summary>
	/// Only deactivates the picker; nothing is resized.
	/// </summary>
	void ResizeRect(){
		this.gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update () {
	
	}
	public void Close(){
	}

	/// <summary>
	/// If Btn is not in Btns, every button dims and CurCountry keeps its old value, which is still
	/// sent.
	/// </summary>
	public void SelectButton(ButtonBase Btn){
		for(int i = 0 ; i < Btns.Count ; i++){
			ButtonBase curBtn = Btns[i];
			if(curBtn == Btn){
				// Fades to opaque white over 0.3 seconds with an OutExpo ease; others go to alpha
				// 0.5.
				DOTween.To(()=> curBtn.Btn.image.color, x=> curBtn.Btn.image.color = x, Color.white, 0.30f).SetEase(Ease.OutExpo);
				CurCountry = curBtn.BtnString;
				
			}else{
				DOTween.To(()=> curBtn.Btn.image.color, x=> curBtn.Btn.image.color = x, new Color(1.0f, 1.0f, 1.0f, 0.5f), 0.30f).SetEase(Ease.OutExpo);
			}
		}
		
		if(CountryReciever != null){
			CountryReciever.SendMessage("GetCountryFromSelection", CurCountry);
		}
		// Closes after notifying, so the receiver handles the code while the picker is still
		// active.
		this.gameObject.SetActive(false);
	}


}
