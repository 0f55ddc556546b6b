/*
 * Decides how the application may run by combining a license text file in the working directory, a
 * binary marker file in the common application data folder, and replies from a license web server.
 * checkLizense reads the text file and either checks an evaluation date locally or uses the marker
 * status to fetch messages, reregister or register. Every server request goes through Connect,
 * which sends one adapter address and leaves the reply in msgstring. Awake must run first, since
 * it fills macAdresses and prefixes the URLs. The outcome stays in a static field that getResult
 * returns.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using UnityEngine;
using Utils;

public class Ba_Register : MonoBehaviour {
	public enum RegisterResult { PIRATED, PLAYER , WEB, DEMO, EDITOR, NONE};
	/// <summary>
	/// Static, so every instance shares one outcome; it stays PIRATED unless a check path assigns
	/// another value.
	/// </summary>
	private static RegisterResult ok = RegisterResult.PIRATED;

	/// <summary>
	/// The marker holds a version byte, the ticks of its write time and a status byte: 0 for
	/// unregistered, 1 for registered, 20 for a file judged wrong.
	/// </summary>
	private static FileInfo licFileInfo = new FileInfo(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) +"\\presenter.dat");
	private string msgstring = "";
	private string registerstring = ""; //in Editor speichern
	private string VERSION = "3.0";
	/// <summary>
	/// Connect accepts a reply only if it starts with this prefix, and strips it before storing the
	/// reply.
	/// </summary>
	private const string presenterIdentification="PRES_"; //for secure wwwReturn

	private string secretKey = "SECRET_KEY_PLACEHOLDER";
	private string baseURL = "http://license.example/secure/";
	private string licenseURL = "PresenterLicense_v1_debug_1.php?";
	private string freelicenseURL = "FreePresenterLicense_v1_debug_1.php?";
	private string messageURL = "PresenterMessage_v3_1.php?";


	/// <summary>
	/// While this is 0, a timestamp mismatch in the marker is only logged, and all-zero adapter
	/// addresses are still sent to the server.
	/// </summary>
	private int securityLevel;

	private string[] macAdresses;
	private string machine;
	private string key;
	/// <summary>
	/// Index of the adapter being tried by reregister or clearLicense; Connect reads it so that
	/// No_Networkadapter is shown only on the first try.
	/// </summary>
	private int netIdCounter = 0;

	/// <summary>
	/// Sent as the error argument of each request; SetErrorMessage replaces it.
	/// </summary>
	private string lastError = "OK";

	// Interop functions, strcuts, and constants to read Network Card Parameters
	[DllImport("Iphlpapi.dll", EntryPoint="GetAdaptersAddresses")]
	[return: MarshalAs(UnmanagedType.U4)]
	public static extern uint GetAdaptersAddresses(
		[MarshalAs(UnmanagedType.U4)] UInt32 Family,
		[MarshalAs(UnmanagedType.U4)] UInt32 flags,
		[In] IntPtr Reserved, 
		[In] IntPtr PAdaptersAddresses,
		[MarshalAs(UnmanagedType.U4)] ref UInt32 pOutBufLen);
	
	/// <summary>
	/// The field order and sizes must match the native adapter record, because PtrToStructure
	/// copies the fields in sequence; only Next, AdapterName and PhysicalAddress are read here.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public class IP_Adapter_Addresses
	{  
		// First member of struct determine Size of Struct
		public uint Length;  
		public uint IfIndex;  
		public IntPtr Next;  

		// Here begins the pointers
		public IntPtr AdapterName;  
		public IntPtr FirstUnicastAddress;  
		public IntPtr FirstAnycastAddress;  
		public IntPtr FirstMulticastAddress;  
		public IntPtr FirstDnsServerAddress;  
		public IntPtr DnsSuffix;  
		public IntPtr Description;  
		public IntPtr FriendlyName;   

		// Her ethernet address
		[MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst = 8)]
		public byte[] PhysicalAddress; 

		// Second member of struct determin Size of Ethernet Address notation
		public uint PhysicalAddressLength; 
		public uint flags; 
		public uint Mtu; 
		public uint IfType; 
		public uint OperStatus; 
		public uint Ipv6IfIndex; 
		public uint ZoneIndices; 
		public IntPtr FirstPrefix;  
	};   

	void Awake(){
	    macAdresses=getMacadresses();
		machine= System.Environment.MachineName;
		licenseURL = baseURL + licenseURL;
		freelicenseURL = baseURL + freelicenseURL;
		messageURL = baseURL + messageURL;

	}
	
	/// <summary>
	/// Returns three slots; slots for missing adapters stay null. Each entry joins the first six
	/// address bytes as decimal numbers with no separator, so bytes 0,1,2,10,11,255 give
	/// "0121011255" and an all-zero address gives "000000".
	/// </summary>
	string[] getMacadresses(){
		string[] erg = new string[3];

		IntPtr ptrAdapterInfo;
		ptrAdapterInfo=default(IntPtr);

		// The first call uses a 100-byte buffer; when it returns 111 it has written the needed
		// size into dwBufLen, so the buffer is freed and allocated again at that size.
		UInt32 dwBufLen = 100;
		ptrAdapterInfo = Marshal.AllocHGlobal(100);
		uint dwRetVal = GetAdaptersAddresses(
			0,//Family
			0,//flags
			(IntPtr)0,//Reserved 
			ptrAdapterInfo,
			ref dwBufLen);
		if(dwRetVal == 111){
			Marshal.FreeHGlobal(ptrAdapterInfo);
			ptrAdapterInfo = Marshal.AllocHGlobal((int)dwBufLen);
			dwRetVal = GetAdaptersAddresses(
				0,//Family
				0,//flags
				(IntPtr)0,//Reserved 
				ptrAdapterInfo,
				ref dwBufLen);
		}
		// One managed object is refilled for each node, and its Next pointer moves the walk along
		// the native list.
		IP_Adapter_Addresses pAdapterInfo = 
			new IP_Adapter_Addresses();
		IntPtr pEachAdapterInfo = ptrAdapterInfo;
		string strRetAdd=string.Empty;
		int i=0;
		// Stops at the end of the list or after three adapters, whichever comes first.
		while(pEachAdapterInfo != (IntPtr)0 && i < erg.Length){
			Marshal.PtrToStructure(pEachAdapterInfo, pAdapterInfo);   
			string strName = Marshal.PtrToStringAnsi(pAdapterInfo.AdapterName);   
			strRetAdd = "";
			for (int j = 0; j < 6; j++) {
				strRetAdd+=pAdapterInfo.PhysicalAddress[j].ToString();
			}
			erg[i]=strRetAdd;
			i++;
			pEachAdapterInfo = pAdapterInfo.Next;
		}
		return erg;
	}


	// returns info from licenseServer
	public IEnumerator checkLizense() {
		Ba_Debug.Log(0,"begin LicenseCheck",this);
		msgstring = "";
		registerstring = ""; 
		int licFileContent;
	    string[] licfileLines;

		//keine Datei - kein Recht auf Ausführung
		if(!File.Exists(Directory.GetCurrentDirectory()+"/presenter.license")){
			ok = RegisterResult.PLAYER;
		}
		else {
			licfileLines = File.ReadAllLines("presenter.license");
			key = licfileLines[0].Trim();
			// The "installation" key only shows a message and leaves ok unchanged.
			if(key == "installation"){
				Ba_Message.show_OK("Kopieren Sie bitte Ihre gültige Lizenzdatei\nin den Ordner C:/Vendor/Presenter\n\n und starten Sie die Anwendung neu");
			}
			else if(key == "evaluation" && licfileLines.Length > 2){
             	// An evaluation file needs a date in the form year-month-day on the second line
             	// and, on the third, the lowercase MD5 hex of secretKey followed by that date.
             	if(getMd5Hash(secretKey+licfileLines[1].Trim()) != licfileLines[2].Trim()){
					new Ba_Message("wrong_Licenskey");
             	} else {
					string[] d = licfileLines[1].Split('-');
					int year=0;
					int month=0;
					int day=0;
					if(Int32.TryParse(d[0],out year)&&Int32.TryParse(d[1],out month)&&Int32.TryParse(d[2],out day)){
						DateTime ende = new DateTime(year,month,day);
						if(DateTime.Now < ende){
							ok = RegisterResult.DEMO;
						    // Days counts whole days only, so an end 10.5 days away shows 10.
						    Ba_Message.show_OK("Testzeitraum noch\n"+(ende - DateTime.Now).Days + " Tage");
						} else Ba_Message.show_OK("Testzeitraum_abgelaufen");
					} else Ba_Message.show_OK("wrong_Date");
           		}
			} else {
				// Any other key goes through the marker file; a missing marker is created with
				// status 0, which leads to register(0). Status values other than 0, 1 and 20 leave
				// ok unchanged.
				licFileContent=0;
				//Datei mit Registrationseintrag nicht vorhanden
				if (!licFileInfo.Exists) {
					setLicFile(licFileInfo,0);
				} else {
					licFileInfo.Refresh();
					licFileContent= checkLicFile(licFileInfo);
				}
				Ba_Debug.Log("licFileCheck: " +licFileContent);
				//eingetragen: RegisterServer fragen, ob der Eintrag berechtigt ist
				if(licFileContent == 1){
		            ok = RegisterResult.EDITOR;
					yield return StartCoroutine(checkMessages());
				}//wrong licenseFile
				else if(licFileContent == 20){ 
					Ba_Message.show_OK("wrong_licenseFile");
					yield return StartCoroutine(reregister());	
				}
				//neu: RegisterServer anfragen
				else if (licFileContent == 0) {
					yield return StartCoroutine(register(0));		
				}
			}
		}
	}

	// returns info from licenseServer
	private IEnumerator checkMessages() {
		// The reply is cleared after the request, so it has no effect on ok.
		yield return StartCoroutine(Connect(messageURL, 0));	
		msgstring="";
	}

	/// <summary>
	/// Produces, for example, "licenseFile_corrupt_" followed by each address and "_"; null slots
	/// add only the underscore.
	/// </summary>
	void SetErrorMessage(string s){
		string erg = s+"_";
		for(int i = 0; i < macAdresses.Length; i++){
			erg+=macAdresses[i]+"_";
		}
		lastError = erg;
		Ba_Debug.Log(erg);
	}
	
	// getadress for registration
	private IEnumerator reregister() {
		Ba_Debug.Log("REREGISTER");
		// Reads the adapters again and tries each in turn, stopping as soon as one registration
		// sets EDITOR.
		macAdresses=getMacadresses();
		netIdCounter=0;// check all network cards
		while(ok != RegisterResult.EDITOR && netIdCounter < macAdresses.Length){
			Debug.Log("REREGISTER "+netIdCounter);
			yield return StartCoroutine(register(netIdCounter));
			netIdCounter++;
		}
	}

	//register
	private IEnumerator register(int nwCardID) {
		// Success means the reply contains "_OK_"; then the marker gets status 1 and the reply is
		// kept in registerstring.
		yield return StartCoroutine(Connect(licenseURL, nwCardID));
		if(msgstring.Contains("_OK_")){
			//Datei mit Mac und Name schreiben
			ok = RegisterResult.EDITOR;
			setLicFile(licFileInfo,1);
			registerstring = msgstring;
			msgstring="";
			Ba_Debug.Log("REGISTER ID " + macAdresses[nwCardID]);
			Ba_Message.show_OK("Registration_OK");
		}	
		else {
			Ba_Message.show_OK("Registration_FAILED\n\n"+msgstring);	
		}
    }

	// free licenseSlot
	public IEnumerator clearLicense() {
		netIdCounter=0;// check all network cards
		// On the first "_OK_" reply the marker is set back to status 0 and the application quits;
		// if no adapter succeeds, the last reply is shown.
		while(!msgstring.Contains("_OK_") && netIdCounter < macAdresses.Length){
			yield return StartCoroutine(Connect(freelicenseURL, netIdCounter));
			Ba_Debug.Log("free "+netIdCounter);
			netIdCounter++;
			if(msgstring.Contains("_OK_")){
				setLicFile(licFileInfo,0);
				Application.Quit();
			}
		}
		if(!msgstring.Contains("_OK_")){
			Ba_Message.show_OK("clearLicense failed\n\n"+msgstring);
		}
	}

	//www connect mit return in msgserver - localhost works only in Simulation, registration in Simulation
	private IEnumerator Connect(string url, int cardID) {
		// In the editor every request counts as a success and no network call is made.
		if(Application.isEditor){
			msgstring = "_OK_";	
		} else {

			// An out-of-range index falls back to the first adapter.
			if(cardID >= macAdresses.Length){
				cardID = 0;
			}
			
	 		// && binds tighter than ||, so no request is sent when there are no adapters, or when
	 		// the level is above 0 and the address is all zeros; msgstring then keeps its earlier
	 		// value.
	 		if(macAdresses.Length == 0 || securityLevel > 0 && macAdresses[cardID]=="000000") {
				if(netIdCounter == 0){
		 			Ba_Message.show_OK("No_Networkadapter");
				}
			}
		  	else {
			  	string nwCardID = macAdresses[cardID];
				Ba_Debug.Log("CONNECT "+nwCardID);
				string _urlArgs = "key="+key+"&netadress="+nwCardID+"&machine="+machine+"&version="+VERSION+"&securityLevel="+securityLevel+"&error="+lastError;
			
				WWW regwww = new WWW(url+_urlArgs);
				yield return(regwww);
			
				//no www-connection
				if ((regwww.error != null) || !regwww.text.StartsWith(presenterIdentification)  ){
					Ba_Debug.Log(2,"regwww.error: "+ regwww.error+"  "+url+"  "+regwww.text,this);
					if(regwww.error == null && !regwww.text.StartsWith(presenterIdentification)  ){
						msgstring = "no connection to Licenseserver\n try it later";	
					}
					else {
						msgstring = "Internetconnection failure\n try it later";		
					}
				} else {
					//messagestring from serverfile
					msgstring=WWW.UnEscapeURL(regwww.text).Substring(presenterIdentification.Length);
					Ba_Debug.Log("wwwReturn "+msgstring);
				}
			}
		}
	}

	/// <summary>
	/// Returns 32 lowercase hex characters; the input is encoded with the system default encoding,
	/// so for non-ASCII text the result depends on the code page.
	/// </summary>
	private static string getMd5Hash(string input){
        // Create a new instance of the MD5CryptoServiceProvider object.
        MD5 md5Hasher = MD5.Create();

        // Convert the input string to a byte array and compute the hash.
        byte[] data = md5Hasher.ComputeHash(System.Text.Encoding.Default.GetBytes(input));

        // Create a new Stringbuilder to collect the bytes
        // and create a string.
        System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
        {
            sBuilder.Append(data[i].ToString("x2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

	//check if license file registration is ok
	private int checkLicFile(FileInfo licFileInfo){
		// The stored ticks must equal the file's LastAccessTime, which setLicFile sets to the same
		// moment. On a match the access time is written back, because opening the file may have
		// changed it. On a mismatch at level 0 the stored status is still returned.
		licFileInfo.Refresh();
		DateTime creationTime = licFileInfo.LastAccessTime;
		BinaryReader br = new BinaryReader(licFileInfo.OpenRead());
		br.ReadByte(); // version
		DateTime fileTime = DateTime.FromBinary(br.ReadInt64());
		byte licFileContent = br.ReadByte();
		br.Close ();
		if(!creationTime.Equals(fileTime)){
			if(securityLevel > 0){
				setLicFile(licFileInfo, 20);
				return 20;
			}
			else SetErrorMessage("licenseFile_corrupt");
		}else licFileInfo.LastAccessTime = fileTime;
		return licFileContent;
	}
	
	// if licenseServer return neu eintrag
	private void setLicFile(FileInfo licFileInfo, byte b){
		// Writes 10 bytes: a version byte, the ticks and the status. The access time is then set
		// to the same moment, so checkLicFile can compare the two later.
		DateTime currentTime = DateTime.Now;
		byte version = 2;

		FileStream fs;
		if(licFileInfo.Exists) fs = licFileInfo.OpenWrite();
		else fs = licFileInfo.Create();
		BinaryWriter bw = new BinaryWriter (fs);
		bw.Write(version);
		bw.Write(currentTime.Ticks);
		bw.Write(b);
		
		bw.Close ();
		licFileInfo.Refresh(); // Mono's FileInfo otherwise keeps the "missing" it saw before Create
		licFileInfo.Attributes = FileAttributes.NotContentIndexed;
		licFileInfo.LastAccessTime = currentTime;

	}

	/// <summary>
	/// Returns the static outcome; it stays PIRATED until one of the check paths assigns another
	/// value.
	/// </summary>
	public RegisterResult getResult() {
		return ok;	
	}
}
