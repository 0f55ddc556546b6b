/*
 * Builds a macOS player bundle by copying a template .app folder into a temp folder and adding to
 * its Contents the symbol and material bundles in use, support files and a fresh scene binary. The
 * bundle is then copied next to the chosen file and, on request, zipped with 7z.exe. init sets the
 * paths and calls createDataFile, which copies the template and starts the addSymbols2Content
 * coroutine. That coroutine does the remaining work and ends by clearing the temp folder through
 * exit. symbList records the source files already handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;


public class PlayerLib_osx : MonoBehaviour
{
    private string filenameWithoutExt;
    private bool toggle;
    private Process p;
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
    private string macAppSrcDir;
    private string macContentsPath;
    /// <summary>
    /// The temp copy of the template bundle, named after the target; everything in tempdir is later
    /// copied to destDir.
    /// </summary>
    private string macapp_tempdir;
    private string tempdir;
    private string destDir;

    public void init(string _filename, bool _toggle)
    {
        filenameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(_filename.clearString());
        dataDir = Utils.ApplicationStatus.DataPath;
        utDataDir = Application.dataPath;
        zipSrcDir = utDataDir + "\\zipsource\\";
        tempdir = zipSrcDir + "\\temp";
        macAppSrcDir = zipSrcDir + "macplayer.app";
        macapp_tempdir = zipSrcDir + "temp\\" + filenameWithoutExt + ".app"; // und in korrekten Ordner schreiben
        // CreateDirectory also creates any missing parent folders.
        if (!System.IO.Directory.Exists(macapp_tempdir)) System.IO.Directory.CreateDirectory(macapp_tempdir);
        macContentsPath = macapp_tempdir + "\\Contents\\";

        splashfile = utDataDir + "\\playerSplash.jpg";
        settings = utDataDir + "\\playerSettings.dat";
        logfile = utDataDir + "\\output_log.txt";
        prsFile = Utils.ApplicationStatus.LoadedFilename;
        toggle = _toggle;
        
        destDir = new System.IO.FileInfo(_filename).DirectoryName + "/";
        zipfile = destDir + filenameWithoutExt + ".app.zip";
        // Zips the temp .app folder into "<name>.app.zip" in destDir.
        t7zArg = "a -tzip \"" + zipfile + "\" \"" + macapp_tempdir + "\"";
        createDataFile();
    }

    private void createDataFile()
    {
        symbList.Clear();
        Textout.setText("\nerstelle... " + filenameWithoutExt);
        copyAllFiles(macAppSrcDir,macapp_tempdir);
        StartCoroutine(addSymbols2Content());

     }

    /// <summary>
    /// Copies srcPath recursively, overwriting existing files; each destination path is the source
    /// path with srcPath replaced by destPath. Example: "X\macplayer.app\Contents\a" becomes
    /// "Y\name.app\Contents\a".
    /// </summary>
    private void copyAllFiles(string srcPath, string destPath)
    {
        foreach (string filepath in System.IO.Directory.GetFileSystemEntries(srcPath))
            {
                string destDataPath = filepath.Replace(srcPath, destPath);
               
                if(System.IO.File.Exists(filepath)) System.IO.File.Copy(filepath,destDataPath,true);
                else if(System.IO.Directory.Exists(filepath))
                {
                    if(!System.IO.Directory.Exists(destDataPath))
                         System.IO.Directory.CreateDirectory(destDataPath);
                    copyAllFiles(filepath,destDataPath);
                }
        }

    }

    private IEnumerator addSymbols2Content()
    {
                
        Ba_Open_prs opLoader = (Ba_Open_prs)Ba_Zentrale.getopenFileBeh();
        string objName="",symbBundlePath;

        foreach (string _filename in Ba_Open_prs.getObjectsList().Keys)
        {
            Ba_Open_prs.getSymbolPath(_filename, out objName); // korrektur des namens nach filedialog
            symbBundlePath = macContentsPath + "\\Symbole_3\\" + objName;
            // Only the folder part is kept, so nested symbol folders exist before the copy.
            symbBundlePath = new System.IO.FileInfo(symbBundlePath).DirectoryName;
            if (!System.IO.Directory.Exists(symbBundlePath)) System.IO.Directory.CreateDirectory(symbBundlePath);

            // Symbols are taken from dataDir; sources that don't exist are skipped.
            if (!symbList.Contains(dataDir + objName) && System.IO.File.Exists(dataDir + objName))
            {
                symbList.Add(dataDir + objName);
				System.IO.File.Copy(dataDir + objName, macContentsPath + "\\Symbole_3\\" + objName, true);
           }
            }

        foreach (string iname in ColorTable.materials.Keys)
        {
            if (ColorTable.materials[iname].isUsed())
            {

                // Text nur einaml!
                string name = iname.Split('&')[0];
                name = name + ".unity3d";
                // Material bundles are found in dataDir\Materials by the part of the key before
                // '&' and copied to Symbole_3\Materials inside Contents.
                if (!symbList.Contains(name) && System.IO.File.Exists(dataDir +"Materials\\"+ name))
                {
                    symbList.Add(dataDir + "Materials\\" + name);
                    symbBundlePath = macContentsPath + "\\Symbole_3\\" + "Materials\\" + name;
                    System.IO.Directory.CreateDirectory(new System.IO.FileInfo(symbBundlePath).DirectoryName);
                    System.IO.File.Copy(dataDir + "Materials\\" + name, symbBundlePath, true);
                }
            }
        }
        // Each copy overwrites its target and throws if the source is missing.
        System.IO.File.Copy(splashfile, macContentsPath + System.IO.Path.GetFileName(splashfile), true);
        System.IO.File.Copy(settings, macContentsPath + System.IO.Path.GetFileName(settings), true);
        System.IO.File.Copy(prsFile, macContentsPath + System.IO.Path.GetFileName(prsFile), true);
        System.IO.File.Copy(logfile, macContentsPath + System.IO.Path.GetFileName(logfile), true);
        // writeBin appends .bin, so the scene lands in Contents as presenterplayer.bin.
        Ba_Save_scene.writeBin(macContentsPath + "presenterplayer");
        // Empties an earlier bundle of the same name in destDir so stale files don't remain; the
        // folder itself stays.
        clearDirectory(destDir + filenameWithoutExt + ".app");
        yield return 0;
        // Copies the whole temp folder, which holds the "<name>.app" bundle, into destDir.
        copyAllFiles(tempdir, destDir);

        if (toggle)
        {
            // An older zip is deleted first because the 7z "a" command adds to an existing
            // archive.
            if (System.IO.File.Exists(zipfile)) System.IO.File.Delete(zipfile);
            yield return 0; 
            createZip();
        }
        exit();

    }

    private List<string> symbList = new List<string>();


    private void createZip()
    {


        p = new Process();
        p.EnableRaisingEvents = true;
        p.StartInfo.Arguments = t7zArg;
        // Runs 7z.exe from the zipsource folder and waits for it; start errors are only logged.
        p.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(tempdir);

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
        p.Dispose();

        exit();

    }




    private void exit()
    {
        Textout.clearText();
        clearDirectory(tempdir);

    }

    /// <summary>
    /// Deletes every file and subfolder inside dir, but not dir itself. Returns false if dir is
    /// missing or on the first failed delete, leaving the remaining entries in place.
    /// </summary>
    private bool clearDirectory(string dir)
    {
        if (!System.IO.Directory.Exists(dir)) return false;

        foreach (string file in System.IO.Directory.GetFileSystemEntries(dir))
        {
            try
            {
                if(System.IO.Directory.Exists(file))
                        System.IO.Directory.Delete(file,true);
                else    System.IO.File.Delete(file);
            }
        
            catch {return false;}   
        }
        return true;
    }


}
