// Stand-in for Easy Save 2's built-in ES2_* type handlers that ES2Init registers. Primitives, strings, enums (as
// int), vectors, quaternions and colours are written with the BinaryWriter; the Unity object and geometry types that
// the game never saves only throw.
using System;
using UnityEngine;

public class ES2_bool : ES2Type { public ES2_bool() : base(typeof(bool)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((bool)d); public override object Read(ES2Reader r) => r.reader.ReadBoolean(); }
public class ES2_byte : ES2Type { public ES2_byte() : base(typeof(byte)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((byte)d); public override object Read(ES2Reader r) => r.reader.ReadByte(); }
public class ES2_sbyte : ES2Type { public ES2_sbyte() : base(typeof(sbyte)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((sbyte)d); public override object Read(ES2Reader r) => r.reader.ReadSByte(); }
public class ES2_char : ES2Type { public ES2_char() : base(typeof(char)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((char)d); public override object Read(ES2Reader r) => r.reader.ReadChar(); }
public class ES2_decimal : ES2Type { public ES2_decimal() : base(typeof(decimal)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((decimal)d); public override object Read(ES2Reader r) => r.reader.ReadDecimal(); }
public class ES2_double : ES2Type { public ES2_double() : base(typeof(double)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((double)d); public override object Read(ES2Reader r) => r.reader.ReadDouble(); }
public class ES2_float : ES2Type { public ES2_float() : base(typeof(float)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((float)d); public override object Read(ES2Reader r) => r.reader.ReadSingle(); }
public class ES2_int : ES2Type { public ES2_int() : base(typeof(int)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((int)d); public override object Read(ES2Reader r) => r.reader.ReadInt32(); }
public class ES2_uint : ES2Type { public ES2_uint() : base(typeof(uint)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((uint)d); public override object Read(ES2Reader r) => r.reader.ReadUInt32(); }
public class ES2_long : ES2Type { public ES2_long() : base(typeof(long)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((long)d); public override object Read(ES2Reader r) => r.reader.ReadInt64(); }
public class ES2_ulong : ES2Type { public ES2_ulong() : base(typeof(ulong)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((ulong)d); public override object Read(ES2Reader r) => r.reader.ReadUInt64(); }
public class ES2_short : ES2Type { public ES2_short() : base(typeof(short)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((short)d); public override object Read(ES2Reader r) => r.reader.ReadInt16(); }
public class ES2_ushort : ES2Type { public ES2_ushort() : base(typeof(ushort)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((ushort)d); public override object Read(ES2Reader r) => r.reader.ReadUInt16(); }
public class ES2_string : ES2Type { public ES2_string() : base(typeof(string)) {} public override void Write(object d, ES2Writer w) => w.writer.Write((string)d); public override object Read(ES2Reader r) => r.reader.ReadString(); }
public class ES2_Enum : ES2Type { public ES2_Enum() : base(typeof(Enum)) {} public override void Write(object d, ES2Writer w) => w.writer.Write(Convert.ToInt32(d)); public override object Read(ES2Reader r) => r.reader.ReadInt32(); }

public class ES2_Vector2 : ES2Type
{
	public ES2_Vector2() : base(typeof(Vector2)) {}
	public override void Write(object d, ES2Writer w) { var v = (Vector2)d; w.writer.Write(v.x); w.writer.Write(v.y); }
	public override object Read(ES2Reader r) => new Vector2(r.reader.ReadSingle(), r.reader.ReadSingle());
}

public class ES2_Vector3 : ES2Type
{
	public ES2_Vector3() : base(typeof(Vector3)) {}
	public override void Write(object d, ES2Writer w) { var v = (Vector3)d; w.writer.Write(v.x); w.writer.Write(v.y); w.writer.Write(v.z); }
	public override object Read(ES2Reader r) => new Vector3(r.reader.ReadSingle(), r.reader.ReadSingle(), r.reader.ReadSingle());
}

public class ES2_Vector4 : ES2Type
{
	public ES2_Vector4() : base(typeof(Vector4)) {}
	public override void Write(object d, ES2Writer w) { var v = (Vector4)d; w.writer.Write(v.x); w.writer.Write(v.y); w.writer.Write(v.z); w.writer.Write(v.w); }
	public override object Read(ES2Reader r) => new Vector4(r.reader.ReadSingle(), r.reader.ReadSingle(), r.reader.ReadSingle(), r.reader.ReadSingle());
}

public class ES2_Quaternion : ES2Type
{
	public ES2_Quaternion() : base(typeof(Quaternion)) {}
	public override void Write(object d, ES2Writer w) { var q = (Quaternion)d; w.writer.Write(q.x); w.writer.Write(q.y); w.writer.Write(q.z); w.writer.Write(q.w); }
	public override object Read(ES2Reader r) => new Quaternion(r.reader.ReadSingle(), r.reader.ReadSingle(), r.reader.ReadSingle(), r.reader.ReadSingle());
}

public class ES2_Color : ES2Type
{
	public ES2_Color() : base(typeof(Color)) {}
	public override void Write(object d, ES2Writer w) { var c = (Color)d; w.writer.Write(c.r); w.writer.Write(c.g); w.writer.Write(c.b); w.writer.Write(c.a); }
	public override object Read(ES2Reader r) => new Color(r.reader.ReadSingle(), r.reader.ReadSingle(), r.reader.ReadSingle(), r.reader.ReadSingle());
}

public class ES2_Color32 : ES2Type
{
	public ES2_Color32() : base(typeof(Color32)) {}
	public override void Write(object d, ES2Writer w) { var c = (Color32)d; w.writer.Write(c.r); w.writer.Write(c.g); w.writer.Write(c.b); w.writer.Write(c.a); }
	public override object Read(ES2Reader r) => new Color32(r.reader.ReadByte(), r.reader.ReadByte(), r.reader.ReadByte(), r.reader.ReadByte());
}

// Registered by ES2Init but never saved by the game.
public abstract class ES2UnsupportedType : ES2Type
{
	protected ES2UnsupportedType(Type type) : base(type) {}
	/// <summary>
	/// Every handler built on this class throws NotSupportedException on both save and load. Easy
	/// Save 2's own handlers for these Unity types write and read the value instead.
	/// </summary>
	public override void Write(object d, ES2Writer w) => throw new NotSupportedException("ES2 stand-in: saving " + type + " is not supported");
	public override object Read(ES2Reader r) => throw new NotSupportedException("ES2 stand-in: loading " + type + " is not supported");
}

public class ES2_Rect : ES2UnsupportedType { public ES2_Rect() : base(typeof(Rect)) {} }
public class ES2_Bounds : ES2UnsupportedType { public ES2_Bounds() : base(typeof(Bounds)) {} }
public class ES2_Matrix4x4 : ES2UnsupportedType { public ES2_Matrix4x4() : base(typeof(Matrix4x4)) {} }
public class ES2_BoneWeight : ES2UnsupportedType { public ES2_BoneWeight() : base(typeof(BoneWeight)) {} }
public class ES2_Texture2D : ES2UnsupportedType { public ES2_Texture2D() : base(typeof(Texture2D)) {} }
public class ES2_Mesh : ES2UnsupportedType { public ES2_Mesh() : base(typeof(Mesh)) {} }
public class ES2_Material : ES2UnsupportedType { public ES2_Material() : base(typeof(Material)) {} }
public class ES2_Transform : ES2UnsupportedType { public ES2_Transform() : base(typeof(Transform)) {} }
public class ES2_BoxCollider : ES2UnsupportedType { public ES2_BoxCollider() : base(typeof(BoxCollider)) {} }
public class ES2_CapsuleCollider : ES2UnsupportedType { public ES2_CapsuleCollider() : base(typeof(CapsuleCollider)) {} }
public class ES2_SphereCollider : ES2UnsupportedType { public ES2_SphereCollider() : base(typeof(SphereCollider)) {} }
public class ES2_MeshCollider : ES2UnsupportedType { public ES2_MeshCollider() : base(typeof(MeshCollider)) {} }
public class ES2_SkinnedMeshRenderer : ES2UnsupportedType { public ES2_SkinnedMeshRenderer() : base(typeof(SkinnedMeshRenderer)) {} }
public class ES2_AudioClip : ES2UnsupportedType { public ES2_AudioClip() : base(typeof(AudioClip)) {} }
public class ES2_Sprite : ES2UnsupportedType { public ES2_Sprite() : base(typeof(Sprite)) {} }
