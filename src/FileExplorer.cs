/*
 * Saves the loaded scene as a binary file built from a header of section pointers, then packs that
 * file with its symbol and material bundles into a self-extracting Windows player. writeBin writes
 * the header with placeholder pointers, and gotoSection patches each pointer as its section
 * starts; the symbol, material, texture and scene sections follow. PlayerLib.init computes every
 * path, writes the scene binary into a temp folder, stops a running player and creates the data
 * file, which starts a coroutine that writes the 7z file list. createZip then runs 7z.exe and
 * waits for it, and p_Exited joins the SFX module, installer text and archive into an exe, may zip
 * it, and asks whether to start it. The scene data comes from ApplicationStatus,
 * ColorTable.materials and Ba_Open_prs's object list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using Utils;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;


/// <summary>
/// Holds static helpers that write the current scene to disk; the component itself keeps no state.
/// </summary>
public class Ba_Save_scene : MonoBehaviour
{
#region Events

    // Use this for initialization
    void Start()
    {
    }


    /// <summary>
    /// saveAs 
    /// </summary>
    /// <param name="filename">new filename with fullpath</param>
    public static void saveAs(string filename)
    {
        Ba_Open_prs opr = (Ba_Open_prs)Ba_Zentrale.getopenFileBeh();
        // Paths are compared ignoring case, so saving onto the loaded file skips the copy; any
        // other target first receives a copy of the loaded scene file.
        if (ApplicationStatus.LoadedFilename.ToLower() != filename.ToLower())
        {
            // kopiere aktuell geladenes Scene-File nach filename
            System.IO.File.Copy(ApplicationStatus.LoadedFilename, filename,true); 

            // The loaded name is switched before writeBin, so a later save() targets the new file.
            ApplicationStatus.LoadedFilename = filename;
            opr.startCheckUpdate(filename);
        }
        // writeBin appends .bin unless it is already there, so saving as "a.prs" writes
        // "a.prs.bin" next to the copied "a.prs".
        writeBin(filename);
        ApplicationStatus.isSaved = true;
    } 

    /// <summary>
    /// Rewrites the binary for the currently loaded file and marks the scene saved; no copy is
    /// made.
    /// </summary>
    public static void save()
    {
        writeBin(ApplicationStatus.LoadedFilename);
        ApplicationStatus.isSaved = true;
    }

    /// <summary>
    /// Writes three strings, then a count, then that many long placeholders, and returns the stream
    /// position of each placeholder so gotoSection can patch it later; with 6 sections the caller
    /// gets six positions 8 bytes apart.
    /// </summary>
    public static long[] writeHeader(BinaryWriter binW, int sectionOffsetCount)
    {
        long[] sectionOffsets= new long[sectionOffsetCount];
        string[] mach = new string[2];
        // Only the first line of the licence file is used; if the file is missing or empty, this
        // throws after writeBin has already created the target file.
        mach = System.IO.File.ReadAllLines("presenter.license",System.Text.Encoding.Default);
        binW.Write("pepPRESENTER binFile copyright:welbenia.de");
        binW.Write("version:3.1"); // current sceneFormat-Version
        string lic = "pepPRESENTER Lic: " + mach[0]; 
        binW.Write(lic);

        // A reader needs the count first to know how many longs follow.
        binW.Write(sectionOffsets.Length); // anzahl offset-pointer
        for (int i = 0; i < sectionOffsets.Length; i++)
        {
            sectionOffsets[i] = binW.BaseStream.Position; // Pointer merken
            // Each placeholder first holds its own offset, so a section that is never patched
            // points at itself.
            binW.Write(binW.BaseStream.Position); //  erstmal current Position schreiben!
        }
        return sectionOffsets;
    }

    /// <summary>
    /// Marks the current write position as a section start by storing it in the header slot at
    /// sectionOffset, then seeks back so writing continues where it was. Example: with the stream
    /// at 512 and the slot at 70, the eight bytes at 70 become 512 and the position returns to 512.
    /// </summary>
    public static long gotoSection(BinaryWriter binW, long sectionOffset)
    {
        long retPos = binW.BaseStream.Position;
        binW.BaseStream.Seek(sectionOffset, SeekOrigin.Begin);
        binW.Write(retPos);   // Sektionspointer, wird im reader benutzt
        binW.BaseStream.Seek(retPos, SeekOrigin.Begin);
        return retPos;
    }

    /// <summary>
    /// binäres schreiben
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static String writeBin(string filename)
    {
        Debug.Log("saveBin: " + filename + "  " + Time.timeSinceLevelLoad);
        // The check ignores case: "Scene.BIN" stays as it is, and "scene" becomes "scene.bin".
        String newFile = filename + (filename.ToLower().EndsWith(".bin") ? "" : ".bin");
        
        long[] sectionOffsets = new long[0];
        // FileMode.Create truncates an existing file; the using block closes it even if a section
        // throws.
        using (BinaryWriter binW = new BinaryWriter(File.Open(newFile, FileMode.Create)))
        {
            // There are six slots: symbols, materials, textures, scene properties and two tag-only
            // sections.
            sectionOffsets = writeHeader(binW, 6); // ptrCountAndOffsets
            #region write Symbols
            gotoSection(binW, sectionOffsets[0]);
            binW.Write("[SYMBOLE_DATA_DICTIONARY]");
            // The symbol keys and positions are serialized straight onto the underlying stream,
            // between BinaryWriter writes, so a reader must deserialize them at the same point.
            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            // SymbolsPfad -Sequenz ermitteln
            Dictionary<string, float[][]> currenObjList = new Dictionary<string, float[][]>(Ba_Open_prs.getObjectsList());
            string[] symbolKeys = new string[currenObjList.Count];
            // Keys and values come from separate getObjectsList() calls; symbolKeys[i] matches
            // positions[i] only while that dictionary is unchanged between the two copies.
            Ba_Open_prs.getObjectsList().Keys.CopyTo(symbolKeys, 0);
            formatter.Serialize(binW.BaseStream, symbolKeys);

            // 4xFloat pro Symbol ermitteln
            float[][][] positions = new float[currenObjList.Count][][];
            // Each symbol contributes one jagged float array, and the outer array is sized from
            // the count taken above.
            Ba_Open_prs.getObjectsList().Values.CopyTo(positions, 0);
             formatter.Serialize(binW.BaseStream, positions);

            #endregion write Symbols            


            #region write Materialproperties
            // getSettings adds the textures of the written materials to this list, which the
            // texture section then writes.
            List<PRES_Texture2D> usedTextures = new List<PRES_Texture2D>();

            gotoSection(binW, sectionOffsets[1]);
            binW.Write("[MATERIAL]");

            Dictionary<string, PRES_Material> dicMaterials = ColorTable.materials;
            List<PRES_Material> usedMaterials = Ba_Open_prs.getUsedMaterials();
            // Every table entry is counted, and each writes either its key plus settings or the
            // marker string. Example: with three materials of which one is changed and used, this
            // writes 3, then key and settings, then "not_changed" twice.
            binW.Write(dicMaterials.Count);
            foreach (KeyValuePair<string, PRES_Material> entry in dicMaterials)
            {
               if(entry.Value.hasChanged() && usedMaterials.Contains(entry.Value))
                {
                    binW.Write(entry.Key);
                    entry.Value.getSettings(ref usedTextures, false).writeInStream(binW);
                 }else binW.Write("not_changed");
            }
            #endregion write Materialproperties

            #region write used Textures 
            // This section must follow the material section, because usedTextures is filled only
            // there.
            gotoSection(binW, sectionOffsets[2]);
            binW.Write("[USED_TEXTURES]");
            // The texture count is followed by one name and settings pair for each texture.
            binW.Write(usedTextures.Count);
            foreach (PRES_Texture2D t2D in usedTextures)
            {
                binW.Write(t2D.name);
                t2D.getSettings().writeInStream(binW);
            }
            #endregion 

            #region write Scene properties
            gotoSection(binW, sectionOffsets[3]);
            binW.Write("[SCENE_PROPS]");
            Ba_Zentrale.getSettings().writeInStream(binW);
            #endregion 

            // The reserved sections get only their tags, so all six header pointers are patched.
            gotoSection(binW, sectionOffsets[4]);
            binW.Write("[FOR_LATER_USE_1]");
            gotoSection(binW, sectionOffsets[5]);               // just a marker for the last section            
            binW.Write("[FOR_LATER_USE_2]");
        }
        Debug.Log("saveBin ready " + Time.timeSinceLevelLoad);
        // Returns the name that was actually written, with .bin appended; PlayerLib keeps it as
        // binfile.
        return newFile;
    }

    #endregion Events

}


/// <summary>
/// Builds a Windows player exe from a 7z SFX module, an installer config and a 7z archive of the
/// scene binary, the symbol and material bundles and support files; init starts the whole chain.
/// </summary>
public class PlayerLib : MonoBehaviour
{
    /// <summary>
    /// The target's base name: it names the exe and the zip, forms the bin argument in the
    /// installer config, and is the process name that gets killed.
    /// </summary>
    private string filenameWithoutExt;
    /// <summary>
    /// When true, the finished exe is also zipped, with the -seml switch.
    /// </summary>
    private bool toggle;
    /// <summary>
    /// The 7z process, which p_Exited reuses for the zip step.
    /// </summary>
    private Process p;
    /// <summary>
    /// The 7z command that adds the listed files to the temp copy of data.7z; createDataFile
    /// appends -mx0.
    /// </summary>
    private string t7zArg;
    private string tzipArgs;
    private string exefile;
    private string zip7file;
    private string zipfile;
    private string binfile;
    private string listfile;
    private string datafile;
    private string splashfile;
    private string settings;
    private string prsFile;
    private string logfile;
    private string dataDir;
    private string utDataDir;
    private string zipSrcDir;
    private string tempdir;
    private string destDir;

    /// <summary>
    /// The order matters: first the paths, then the scene binary in temp, then a running player is
    /// stopped, and finally createDataFile starts the coroutine. Only the folder and base name of
    /// _filename are used.
    /// </summary>
    public void init(string _filename, bool _toggle)
    {
        dataDir = ApplicationStatus.DataPath;
        utDataDir = Application.dataPath;
        zipSrcDir = utDataDir + "\\zipsource\\";                            // Vorlagen der Zip Dateien
        tempdir = utDataDir + "\\zipsource\\temp\\";                        // Tempverzeichnis zum zippen
        splashfile = utDataDir + "\\playerSplash.jpg";
        settings = utDataDir + "\\playerSettings.dat";
        // 1. Temp Verzeichnis anlegen
        if (!System.IO.Directory.Exists(tempdir)) System.IO.Directory.CreateDirectory(tempdir);
        // The log is copied into temp so it can be packed; this throws if the log is missing.
        System.IO.File.Copy(utDataDir + "\\output_log.txt", tempdir + "\\output_log.txt", true);
        logfile = tempdir + "\\output_log.txt";
        prsFile = ApplicationStatus.LoadedFilename;

        toggle = _toggle;

        // The base name comes from the cleaned string, while the folder comes from the raw
        // _filename.
        filenameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(_filename.clearString()); // und in korrekten Ordner schreiben
        destDir = new System.IO.FileInfo(_filename).DirectoryName + "/";
        
        // 3. data.7z kopieren
        datafile = zipSrcDir + "data.7z";
        exefile = destDir + filenameWithoutExt + ".exe";
        zip7file = tempdir + "data.7z";
        zipfile = destDir + filenameWithoutExt + ".zip";
        listfile = tempdir +  "list.txt";
        // 4. Liste (siehe unten) in temp anlegen
        // 15. Aktuelle Szenendateien (.bin und aktuelle Symbole) kopieren
        binfile = Ba_Save_scene.writeBin(tempdir + "presenterplayer");
        
        // start parameters für zip und  7z
        string mailSwitch = toggle ? " -seml " : " ";
        // The @ prefix makes 7z read the paths to add from listfile; relative entries resolve
        // against the working directory set in createZip.
        t7zArg = "a -t7z \"" + System.IO.Path.GetFullPath(zip7file) + "\" @\"" + System.IO.Path.GetFullPath(listfile)  + "\"" ;
        // Zips only the finished exe, stored without compression.
        tzipArgs = "a -tzip \"" + zipfile + "\"" + mailSwitch +" -mx0 \"" + exefile + "\"";
        // A running copy of the player is stopped before the new exe is written.
        killRunningPlayer();

        createDataFile();
   }

    private void createDataFile()
    {
        symbList.Clear();
        t7zArg += " -mx0"; // keine Komprimierung
        Textout.setText("\nerstelle... " + filenameWithoutExt);
        // Starts from the template data.7z, so 7z adds the listed files to its existing contents.
        System.IO.File.Copy(datafile, zip7file, true);
        StartCoroutine(addSymbols2List());
    }


    /// <summary>
    /// Writes list.txt. Symbol bundles and used material bundles that exist on disk go in sorted,
    /// as paths relative to the parent of the data folder. After them come absolute paths of the
    /// binary, splash, settings, log and the loaded scene file. The coroutine then waits a frame
    /// and calls createZip.
    /// </summary>
    public IEnumerator addSymbols2List()
    {
        if (!System.IO.File.Exists(binfile))
        {
            Textout.setText("\nERROR: file not exist");
            yield break;
        }
        Ba_Open_prs opLoader = (Ba_Open_prs)Ba_Zentrale.getopenFileBeh();
         
       
        foreach (string _filename in Ba_Open_prs.getObjectsList().Keys)
        {
            string objName = "";
            Ba_Open_prs.getSymbolPath(_filename, out objName);

            // Example: objName "a/b.unity3d" becomes "Data\Symbole_3\a\b.unity3d".
            string clearfile = "Data/Symbole_3/" + objName;
            clearfile = clearfile.Replace('/', '\\');

            // relativ zum Arbeitsverzeichnis von 7z (Ordner über Data), nicht zum aktuellen Verzeichnis
            if (!symbList.Contains(clearfile) && System.IO.File.Exists(System.IO.Path.GetDirectoryName(utDataDir) + "\\" + clearfile))
            {
                symbList.Add(clearfile);
            }
        }

        foreach (string iname in ColorTable.materials.Keys)
        {
            if (ColorTable.materials[iname].isUsed())
            {

                // Text nur einaml!
                string name = iname.Split('&')[0];
                name = "Data/Symbole_3/Materials/" + name + ".unity3d";
               
                name = name.Replace('/', '\\');
                if (!symbList.Contains(name) && System.IO.File.Exists(System.IO.Path.GetDirectoryName(utDataDir) + "\\" + name))
                {
                    symbList.Add(name);
                }
            }
        }
        // Only the bundle entries are sorted; the fixed files are appended after the sort.
        symbList.Sort();

        symbList.Add(new System.IO.FileInfo(binfile).FullName);
        symbList.Add(splashfile);
        symbList.Add(settings);
        symbList.Add(logfile);
        symbList.Add(prsFile);
        string sl = "";
        foreach (string sName in symbList) sl += sName + "\r\n";
        // The list has one path per CRLF-terminated line and overwrites any earlier list.
        System.IO.File.WriteAllText(listfile, sl);
        yield return 0;
        createZip();
    }

    private List<string> symbList = new List<string>();


    /// <summary>
    /// Runs 7z.exe with the parent of the data folder as working directory, so "Data\..." entries
    /// resolve, and blocks until it exits. A failure to start it is only logged, and p_Exited runs
    /// either way.
    /// </summary>
    private void createZip()
    {
        p = new Process();
        p.EnableRaisingEvents = true;
        p.StartInfo.Arguments = t7zArg;
        p.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(utDataDir);

        p.StartInfo.FileName = zipSrcDir + "7z.exe";
        try
        {
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.ErrorDialog = true;
            p.Start();
            p.WaitForExit();
        }
        catch (Exception e)
        {
            Debug.Log("ERROR on Zip: " + e.Message);

        }

        p_Exited(null, new System.EventArgs()); // erzeugen Sfx -Aufruf

    }


    /// <summary>
    /// Zip mit 7-ZIP nicht in .Net möglich
    /// nach dem Zip wird self-extracting-sfx (7z.exe) erstellt:
    /// SFX-Modul, Installer-Konfiguration und Daten werden binär aneinandergehängt
    /// </summary>
    private void p_Exited(System.Object sender, System.EventArgs e)
    {
        // The exe consists of the 7zS.sfx bytes, then the installer config, then the archive, in
        // that order; the config names presenterplayer.exe to run with "<name>.bin" as its
        // parameter.
        byte[] bufferSFX = System.IO.File.ReadAllBytes(zipSrcDir + @"\7zS.sfx");
        string installerText = ";!@Install@!UTF-8!\n";
        installerText += "ExecuteFile=\"presenterplayer.exe\"\n";
        installerText += "ExecuteParameters=\"" + filenameWithoutExt + ".bin\"\n";
        installerText += ";!@InstallEnd@!";

        // ASCII encoding writes a '?' for each non-ASCII character in the name.
        byte[] bufferInstaller = StrToByteArray(installerText);
        byte[] bufferData = System.IO.File.ReadAllBytes(zip7file);

        // FileMode.Create replaces an earlier exe of the same name.
        System.IO.FileStream fs = System.IO.File.Open(exefile, System.IO.FileMode.Create);
        fs.Write(bufferSFX, 0, bufferSFX.Length);
        fs.Write(bufferInstaller, 0, bufferInstaller.Length);
        fs.Write(bufferData, 0, bufferData.Length);
        fs.Flush();
        fs.Close();

        // als zip SFX
        if (toggle)
        {
            // Reuses the 7z process object with the zip arguments; this run is not waited for.
            p.StartInfo.Arguments = tzipArgs;
            p.Start();
        }

        // checkPlayerEXE handles the YES/NO answer and then clears the temp folder.
        var msgWindow = Ba_Message.show_YES_NO(Ba_TextFromCSV.getMsgText("startPlayer"));
        msgWindow.MessageReturn += new EventHandler<MsgArgs>(checkPlayerEXE);

    }



    /// <summary>
    /// Looks for a process whose name equals the target base name, ignoring case. Only if one is
    /// found does it kill that process, then the first process whose name contains
    /// "presenterplayer". Processes whose name can't be read are skipped, and other exceptions are
    /// logged.
    /// </summary>
    private void killRunningPlayer()
    {
        Process[] processes = Process.GetProcesses();
        try
        {
            Process sfxInstance = Array.Find(processes, item =>
            {
                try
                {   
                
                    return item.ProcessName.Equals(filenameWithoutExt, StringComparison.OrdinalIgnoreCase); // the running <name>.exe, no other program
                }
                catch (Exception)
                {

                }
                return false;
            });
            if (sfxInstance != null)
            {
                sfxInstance.Kill();
                Array.Find(processes, item =>
                {
                    try
                    {
                        return item.ProcessName.ToLower().Contains("presenterplayer");
                    }
                    catch (Exception e)
                    {
                        Debug.Log("kill error1 " + e.Message);
                    }
                    return false;
                }).Kill();
            }
        }
        catch (Exception e)
        {
            Debug.Log("kill error2 " + e.Message);
        }
    }




    /// <summary>
    /// check for playerEXE and start it
    /// </summary>    
    private void checkPlayerEXE(System.Object sender, MsgArgs ret)
    {

        // The new exe starts only if it exists and the user answered YES; exit runs in both cases.
        if (System.IO.File.Exists(exefile) && ret.ret == MsgReturns.YES)
        {
            System.Diagnostics.Process piePlayer = new System.Diagnostics.Process();
            piePlayer.EnableRaisingEvents = true;
            piePlayer.StartInfo.FileName = exefile;
            piePlayer.Start();
       }
        exit();    
    }

    private void startPlayer_Exited(System.Object sender, System.EventArgs e)
    {
        exit();
    }

    /// <summary>
    /// Clears the status text and deletes the files directly inside tempdir, but not its
    /// subfolders; a file that can't be deleted is left. If init never ran, no files are touched.
    /// </summary>
    public void exit()
    {
        Textout.clearText();
        if (tempdir != null)
        foreach (string file in System.IO.Directory.GetFiles(tempdir))
        {
            try
            {
                    System.IO.File.Delete(file);
            }
            catch
            {
            }    
        }

    }

    public static byte[] StrToByteArray(string str)
    {
        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
        return encoding.GetBytes(str);
    }
}
