using System;
using Utils;

namespace Enums{		
	/// <summary>
	/// Values are layer numbers by position, 0 to 22; Scene in Program uses 2, 9, 10 and 20 as
	/// numbers, so inserting a member shifts them.
	/// </summary>
	public enum Layers : int { 
		Default,  //0
		TransparentFX,  //1
		IgnoreRaycast,  //2
		Intern1,
		Water,
		Intern2,
		Intern3,
		Intern4,
		Preview_True,
		Preview_NonHit,
		DragCube,
		Text,
		RaycheckForZ,
		WaterReflektion,
		Terrain,
		LOD_1,
		LOD_0,
		LOD_RenderTexture,
		Preview_False,
		Shadow,
		ScrollPlane,
		RayCollider,
		LOD_0_MirrorOnGround};  //22
	
	//contentkind of material
	public enum ContentTypes {NONE, COLOR, TEXTURE, SYMBOL, P3_FUNCTION};
	//functions of P3
	public enum Functions {NONE, SET_SYMBOL, SET_COLOR, SET_TEXTURE, SET_SPECIAL, RESET, UNDO, REDO, EDIT_TEXTURE, EDIT_SPECIAL, EDIT_SYMBOL, HIDE_SHADOW, HIDE_MATERIAL, SET_ANIMCOLORS}


	/*possible mapping of vertexcolors
	 * only VertexColor 4 and 2 used
	 * */
	[Flags]
	public enum UvType{
		/// <summary>
		/// Being 0, _uvwLOGO has no bit; it can only be tested by comparing the whole value with 0.
		/// </summary>
		_uvwLOGO = 0,//texture is FRONT and CYL mapped on one surface
		_uvwDUPLICATE = 1,//remapping of existing color, only scale texture 
		_uvwTOP = 2,//Texturemapping with one xorth,ytop,z-bottom UV on every surface
		_uvwFRONT = 4, //Texturemapping with xy-Front, Right, xy-Back, Left views and 
		_uvwCYL = 8,//cylinder uv
		_NOSCALE = 16, //don't change scale and offset when mapping is changed
		_NOXSCALE = 32,  
		MIRROR = 64, //Texture is mirrored at Y-Axis
		LOGO_ONLY = 128,//Texture could be mapped only once on a surface
		FakeY = 256, FakeZ = 512, CalculateY = 1024, UseSlopeYForScale = 2048, UseSlopeXForScale = 4096
	};
}
//messages that can be use in Ba_Message
namespace Utils{
	public enum MsgReturns { CANCEL, OK, YES, NO};
}
