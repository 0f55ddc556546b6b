/*
 * Base component for a symbol built from rows of float data: updateMeshes stores the rows, and the
 * getters turn one row into a transform matrix, position, rotation or scale. A row holds position
 * at indices 0–2, scale at 3–5, an angle at 6 and axis vectors at 9–17, so each row needs at least
 * 18 entries. Subclasses extend updateMeshes and saveAs.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Globalization;

public abstract class APresenterSymbolObject : MonoBehaviour
{
    public Matrix4x4[] transforms;
    public bool centredXPivot;
    protected Vector3[] scaleVecs;
    public int[] mirrorValues;
	
	protected PresenterSymbol presenterSymbol;
	public PresenterSymbol getSymbol(){ return presenterSymbol; }
	
    protected float[][] floatArray;
    /// <summary>
    /// en-US keeps a period as the decimal separator whatever the machine's culture is.
    /// </summary>
    protected NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
	
	private bool hasRayColl = false;
	public bool HasRayColl	{
		get{ return hasRayColl;}
		set{ hasRayColl = value;}
	}
	
	public virtual void updateMeshes(float[][] data){
		floatArray = data;
	}
	
	public void removeMirror(){
		RemoveMirrorValue(floatArray);
	}
	
	/// <summary>
	/// Makes column 3 of every row non-negative in place, and returns that same array.
	/// </summary>
	public static float[][] RemoveMirrorValue(float[][] data){
		for(int i =0; i<data.Length; i++)
			data[i][3] = Math.Abs(data[i][3]);
		return data;
	}
	
	public virtual void saveAs(string s){
		
	}

	private void start()
    {		
    }
	
	/**
	 *  remove all transforms and then destroy the gameObject with pres scripts
	 */
	public virtual void destroyPO(){
		// Overrides can react to null here; the base version only sets floatArray to null.
		updateMeshes(null);
		if(presenterSymbol != null)
			presenterSymbol.destroy();		
		Destroy(gameObject, 0.1f);
	}
	
    public float[][] getFloatArray()
    {
        return floatArray;
    }

    public Matrix4x4 getTransformMatrix(int index){
		return getTransformMatrix(floatArray[index]);
	}
	
    protected Matrix4x4 getTransformMatrix(float[] sdata)
    {
        Matrix4x4 matrix = new Matrix4x4();
        // Columns one and three are negated vectors from indices 9–11 and 12–14; the matrix is
        // then preceded by a fixed 90° X rotation with scale -1 and followed by a rotation by the
        // negated angle at index 6.
        matrix.SetColumn(0, new Vector3(-sdata[9], -sdata[10], -sdata[11]));
        matrix.SetColumn(1, new Vector3(sdata[15], sdata[16], sdata[17]));
        matrix.SetColumn(2, new Vector3(-sdata[12], -sdata[13], -sdata[14]));
        matrix.SetColumn(3, new Vector4(sdata[0], sdata[1], sdata[2], 1));

        Vector3 scaleVec = Vector3.one;
        return Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(90, 0, 0), Vector3.one * -1) * matrix *
			Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(270, -sdata[6], 0), scaleVec);
    }

    protected Vector3 getPositionFromMatrix(Matrix4x4 mx)
    {
        return new Vector3(mx.m03, mx.m13, mx.m23);
    }

	public int getMirrorValue(Vector3 vs){
		// Gives 1 when an odd number of components are negative: (-1,1,1) gives 1, (-1,-1,1) gives
		// 0.
		return (vs.x<0?1:0)^(vs.y<0?1:0)^(vs.z<0?1:0);
	}
	
	public Vector3 getScaleFromMatrix(Matrix4x4 mx){
        // Finds the row by locating an equal matrix in transforms, so transforms and floatArray
        // must share one order.
        return getScaleFromData(Array.IndexOf(transforms, mx));
    }
	
	public Vector3 getScaleFromData(int ind){
		return new Vector3(floatArray[ind][3], floatArray[ind][4], floatArray[ind][5]);
	}
	
	public Vector3 getScaleFromDataYZ(int ind){
		return new Vector3(floatArray[ind][3], floatArray[ind][5], floatArray[ind][4]);
	}
	
	public Quaternion getRotationFromData(int ind){
		Matrix4x4 mx = getTransformMatrix(ind);
        return Quaternion.LookRotation(mx.MultiplyVector(Vector3.forward), mx.MultiplyVector(Vector3.up));
	}

    public Vector3 getPositionFromData(int ind)
    {
        return getPositionFromMatrix(getTransformMatrix(ind));
    }

    public Vector3 getPositionFromTransforms(int ind)
    {
		return getPositionFromMatrix(transforms[ind]);
	}

    protected float getYAngle(int ind)
    {
        return -floatArray[ind][6];
    }
	
    public bool isBiggerThan(Vector3 size, Vector3 vec)
    {
        // True as soon as vec fits within size scaled by any one entry of scaleVecs: size (2,2,2)
        // with (1,0.5,1) gives (2,1,2), which (1,1,1) fits. An empty array gives false.
        for (int i = 0; i < scaleVecs.Length; i++)
        {
            Vector3 v = Vector3.Scale(size, scaleVecs[i]);
            if (Vector3.Max(vec, v) == v)
                return true;
        }
        return false;
    }
}
