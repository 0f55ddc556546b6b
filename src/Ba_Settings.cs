/*
 * Saves and loads a settings object with BinaryFormatter, either to a file or as a length-prefixed
 * block inside a caller's binary stream. Every save writes two objects in order, the version
 * number and then whatever getSettings returns; every load reads two objects back and passes them
 * to setObjects, which keeps the settings only when the version matches. Subclasses change what is
 * stored by overriding getSettings and setSettings. Errors are logged rather than thrown, so a
 * failed load leaves the current settings as they were.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;

[Serializable]
public class Ba_Settings
{
    public object[][] settingsTable;
    private String filename;	
	protected int version;

    public Ba_Settings() { }

    /// <summary>
    /// The filename is used exactly as given here, unlike saveAs, which builds a path; loading
    /// starts straight away.
    /// </summary>
    public Ba_Settings(string filename, int version)
    {
        this.filename = filename;
		this.version = version;
        Load();
    }

    private void setFilename(String filename)
    {
        // For example "options" becomes the data path followed by "/options.dat".
        this.filename = Application.dataPath + "/" + filename + ".dat";
    }
	
	protected virtual object getSettings(){
		return settingsTable;
	}
	
	protected virtual void setSettings(object o){
		settingsTable = (object[][])o;
	}
	
	protected object[] getObjectsToSerialize()
    {
        object[] o ={ version, getSettings() };
		return o;
    }

    protected void setObjects(object[] o)
    {
        int version = (int)o[0];
        // A different version leaves the current settings untouched, with no message.
        if (version != this.version)
        {
            return;
        }
        setSettings(o[1]);
    }
    public void saveAs(String filename)
    {
        setFilename(filename);
        Save();
    }

    public void Save()
    {
        Stream SaveFileStream = null;
        try
        {
            IFormatter formatter = new BinaryFormatter();

            // FileMode.Create replaces any existing file.
            SaveFileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);

			var o = getObjectsToSerialize();
            foreach (object O in o)
                formatter.Serialize(SaveFileStream, O);
        }
        catch (Exception e)
        {
            Debug.Log("settingsSaveERROR: " + e.Message);
        }
        finally
        {
            if (SaveFileStream != null) SaveFileStream.Close();
        }
    }

    public void writeInStream(BinaryWriter bw)
    {
        MemoryStream SaveFileStream = new MemoryStream();
        try
        {
            IFormatter formatter = new BinaryFormatter();
			var o = getObjectsToSerialize();
            foreach (object O in o)
                formatter.Serialize(SaveFileStream, O);
            // Serialising to memory first means a failure writes only an empty block to bw. The
            // length prefix lets readFromStream take exactly this block.
            bw.Write((int)SaveFileStream.Length);
            SaveFileStream.WriteTo(bw.BaseStream);
        }
        catch (Exception e)
        {
            Debug.Log("settingsSaveERROR: " + e.Message);
            bw.Write(0);
        }
        finally
        {
            if (SaveFileStream != null) SaveFileStream.Close();
        }
    }

    public void readFromStream(BinaryReader br)
    {
        // The whole block is read before parsing, so br ends after it even if deserializing fails;
        // a length of 0 from a failed write gives an empty stream whose read fails and is logged.
        int bufferSize = br.ReadInt32();
        MemoryStream SaveFileStream = new MemoryStream(br.ReadBytes(bufferSize));
        try
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new SettingsBinder();
            // This array only supplies how many objects to read; each entry is replaced by the
            // deserialized value.
            object[] o = getObjectsToSerialize();
            for (int i = 0; i < o.Length; i++)
                o[i] = formatter.Deserialize(SaveFileStream);
            setObjects(o);
        }
        catch (Exception e)
        {
            Debug.Log("settingsOpenERROR: " + e.Message);
        }
        finally
        {
            if (SaveFileStream != null) SaveFileStream.Close();
        }
    }

    public void reload()
    {
        Load();
    }

    private void Load()
    {
        Stream SaveFileStream = null;
        try
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new SettingsBinder();
            // A missing file throws here and is logged, keeping the settings unchanged.
            SaveFileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None);

            object[] o = getObjectsToSerialize();
            for (int i = 0; i < o.Length; i++)
                o[i] = formatter.Deserialize(SaveFileStream);
            setObjects(o);
        }
        catch (Exception e)
        {
            Debug.Log("settingsLoadERROR: " + e.Message);
        }
        finally
        {
            if (SaveFileStream != null) SaveFileStream.Close();
        }
    }

    // only lets simple values and the program's own types be read back
    internal sealed class SettingsBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Type.GetType returns null for a type it cannot find, which is rejected like a
            // disallowed one.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("settings type not allowed: " + typeName);
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            // Arrays are judged by their element type, so object[][] passes via object[] down to
            // object.
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.Assembly == typeof(Ba_Settings).Assembly)
                return true;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(object))
                return true;
            // the file dialog keeps its recent files in an ArrayList (of strings, each checked on its own)
            if (type == typeof(System.Collections.ArrayList))
                return true;
            // A generic List is allowed only when its element type is.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsAllowed(type.GetGenericArguments()[0]);
            return false;
        }
    }
	
	//  help to store vector and color as int or float[]
	public static int Color2Int(Color c){
		byte r = (byte)(c.r * 255);
		byte g = (byte)(c.g * 255);
		byte b = (byte)(c.b * 255);
		byte a = (byte)(c.a * 255);
		// Red goes into the top byte down to alpha in the lowest; Color(1, 0.5, 0, 1) gives bytes
		// 255, 127, 0, 255, that is 0xFF7F00FF, since channels are truncated, not rounded.
		return (r<<24)+(g<<16)+(b<<8)+a;
	}
	
	public static Color Int2Color(int v){
		// Reverses Color2Int: 0xFF7F00FF gives back (1, 127/255 ≈ 0.498, 0, 1), so a round trip
		// can lose up to one step of 1/255.
		float r = ((v & 0xff000000)>>24)/255f;
		float g = ((v & 0x00ff0000)>>16)/255f;
		float b = ((v & 0x0000ff00)>>8)/255f;
		float a = (v & 0x000000ff)/255f;
		return new Color(r, g, b, a);
	}
	
	/// <summary>
	/// Keeps x, y, z, w order; Float2Vector reads the first four entries, so its array needs at
	/// least four.
	/// </summary>
	public static float[] Vector2Float(Vector4 vec){
		return new float[]{vec.x, vec.y, vec.z, vec.w};
	}
	
	public static Vector4 Float2Vector(float[] f){
	    return new Vector4(f[0], f[1], f[2], f[3]);
	}
}
