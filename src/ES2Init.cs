using UnityEngine;

/// <summary>
/// Awake also runs in edit mode, so the type table is built when the scene opens in the editor.
/// </summary>
[ExecuteInEditMode]
public class ES2Init : MonoBehaviour
{    
	/// <summary>
	/// Creates a dictionary to link types with the extended methods. Added new ES2_YourExtendedType to link an user type with it's methods.
	/// </summary>
	public void Awake()
	{
        // Awake runs before any Start, so the types are registered before other scripts' Start
        // methods save or load.
        ES2Init.Init();
    }

/// <summary>
/// When the scene starts, remove these scripts, 
/// as they only need to be executed once.
/// </summary>
public void Start()
	{
        // Destroy is not allowed in edit mode, so the editor path uses DestroyImmediate. The
        // static type table outlives this object.
        if (Application.isEditor)
			DestroyImmediate( gameObject );
		else
			Destroy( gameObject );
	}

	/// <summary>
	/// This builds a new dictionary, so each call drops every earlier registration, including ones
	/// made elsewhere. Every type Easy Save must handle has to be listed here. A repeated key
	/// overwrites the earlier entry rather than throwing.
	/// </summary>
	public static void Init()
	{
		// Create a dictionary to link all supported types with their  ES2Type extension methods.
		ES2TypeManager.types = new System.Collections.Generic.Dictionary<System.Type, ES2Type>();

		// Add support for Vector2 variables.
		ES2TypeManager.types[typeof(Vector2)] = new ES2_Vector2();

		// Add support for Vector3 variables.
		ES2TypeManager.types[typeof(Vector3)] = new ES2_Vector3();

		// Add support for Vector4 variables.
		ES2TypeManager.types[typeof(Vector4)] = new ES2_Vector4();

		// Add support for Texture2D variables.
		ES2TypeManager.types[typeof(Texture2D)] = new ES2_Texture2D();

		// Add support for Quaternion variables.
		ES2TypeManager.types[typeof(Quaternion)] = new ES2_Quaternion();

		// Add support for Mesh variables.
		ES2TypeManager.types[typeof(Mesh)] = new ES2_Mesh();

		// Add support for Color variables.
		ES2TypeManager.types[typeof(Color)] = new ES2_Color();

		// Add support for Color32 variables.
		ES2TypeManager.types[typeof(Color32)] = new ES2_Color32();

		// Add support for Material variables.
		ES2TypeManager.types[typeof(Material)] = new ES2_Material();

		// Add support for Rect variables.
		ES2TypeManager.types[typeof(Rect)] = new ES2_Rect();

		// Add support for Bounds variables.
		ES2TypeManager.types[typeof(Bounds)] = new ES2_Bounds();

		// Add support for Transform variables.
		ES2TypeManager.types[typeof(Transform)] = new ES2_Transform();

		// Add support for BoxCollider variables.
		ES2TypeManager.types[typeof(BoxCollider)] = new ES2_BoxCollider();

		// Add support for CapsuleCollider variables.
		ES2TypeManager.types[typeof(CapsuleCollider)] = new ES2_CapsuleCollider();

		// Add support for SphereCollider variables.
		ES2TypeManager.types[typeof(SphereCollider)] = new ES2_SphereCollider();

		// Add support for MeshCollider variables.
		ES2TypeManager.types[typeof(MeshCollider)] = new ES2_MeshCollider();

		// Add support for bool variables.
		ES2TypeManager.types[typeof(bool)] = new ES2_bool();

		// Add support for byte variables.
		ES2TypeManager.types[typeof(byte)] = new ES2_byte();

		// Add support for char variables.
		ES2TypeManager.types[typeof(char)] = new ES2_char();		

		// Add support for decimal variables.
		ES2TypeManager.types[typeof(decimal)] = new ES2_decimal();

		// Add support for double variables.
		ES2TypeManager.types[typeof(double)] = new ES2_double();

		// Add support for float variables.
		ES2TypeManager.types[typeof(float)] = new ES2_float();

		// Add support for int variables.
		ES2TypeManager.types[typeof(int)] = new ES2_int();

		// Add support for long variables.
		ES2TypeManager.types[typeof(long)] = new ES2_long();

		// Add support for short variables.
		ES2TypeManager.types[typeof(short)] = new ES2_short();

		// Add support for string variables.
		ES2TypeManager.types[typeof(string)] = new ES2_string();

		// Add support for uint variables.
		ES2TypeManager.types[typeof(uint)] = new ES2_uint();		

		// Add support for ulong variables.
		ES2TypeManager.types[typeof(ulong)] = new ES2_ulong();

		// Add support for ushort variables.
		ES2TypeManager.types[typeof(ushort)] = new ES2_ushort();

		// Add support for enums.
		ES2TypeManager.types[typeof(System.Enum)] = new ES2_Enum();

		// Add support of Matrix variables.
		ES2TypeManager.types[typeof(Matrix4x4)] = new ES2_Matrix4x4();

		// Add support for BoneWeight variables.
		ES2TypeManager.types[typeof(BoneWeight)] = new ES2_BoneWeight();

		// Add support for SkinnedMeshRenderer variables.
		ES2TypeManager.types[typeof(SkinnedMeshRenderer)] = new ES2_SkinnedMeshRenderer();

		// Add support for sbyte variables.
		ES2TypeManager.types[typeof(sbyte)] = new ES2_sbyte();

		// Add your user type extension methods linking here. Example: ES2TypeManager.types[typeof(YourType)] = new ES2UserType_YourType();
		ES2TypeManager.types[typeof(CardState)] = new ES2UserType_CardState(); // Add support for CardState variables.

		// ----------- Changes for HoP card game------------

		// Add support for AudioClip variables.
		ES2TypeManager.types[typeof(AudioClip)] = new ES2_AudioClip();

		// Add support for Sprite variables.
		ES2TypeManager.types[typeof(Sprite)] = new ES2_Sprite();

		// Custom user type links
		ES2TypeManager.types[typeof(GridState)] = new ES2UserType_GridState();
	}
}

/// <summary>
/// Save format for CardState. Fields are written in a fixed order with no names, and Read rebuilds
/// them in that same order and type. Adding, removing, reordering or retyping a field on one side
/// only breaks loading, and files written with the old layout no longer read correctly.
/// </summary>
public class ES2UserType_CardState : ES2Type
{
	public ES2UserType_CardState() : base(typeof(CardState)) {}

	/// <param name="writer">This is the writer to write data to the file.</param>
	/// <param name="obj">This is the object to write.</param>
	public override void Write(object obj, ES2Writer writer)
	{
		// The cast throws InvalidCastException if obj is not a CardState.
		CardState data = (CardState)obj;
		
		// Use the Write method to write data into the file.
		writer.Write( data.eventSelectedDivision );
		writer.Write( data.statNegateFamousGeneral );
		writer.Write( data.statIgnoreFuelShortage );
		writer.Write( data.eventGridSelectionID );
		writer.Write( data.eventAdjacentGridSelectionID );
		writer.Write( data.movesThisTurn );
		writer.Write( data.movedThisTurn );
		writer.Write( data.attackedThisTurn );
		writer.Write( data.cohesionFailed );
		writer.Write( data.attackedBySSUnitLastTurn );
		writer.Write( data.hitFromArtilleryAttack );
		writer.Write( data.outOfSupply );
		writer.Write( data.inSixth );
		writer.Write( data.occupiedModifiers );
		writer.Write( data.bonusCohesion );
		writer.Write( data.hits );
		writer.Write( data.terrainType );
		writer.Write( data.initialEntryPointID );
		writer.Write( data.eventPlayedOnSingleTargetID );
		writer.Write( data.skorzenyTeamsTargetID );
		// This field is written as a list, so Read uses ReadList for it rather than Read.
		writer.Write( data.statSourceIDS );
		writer.Write( data.disposalPhase );
	}
	
	/// <param name="reader">This is the reader to read data from the file.</param>
	public override object Read(ES2Reader reader)
	{
		// Use the Read method to read every parameter. The Read method is generic so you have to tell which variable type to read.
		CardState data = new CardState()
		{
			eventSelectedDivision = reader.Read<int>(),
			statNegateFamousGeneral = reader.Read<bool>(),
			statIgnoreFuelShortage = reader.Read<bool>(),
			eventGridSelectionID = reader.Read<string>(),
			eventAdjacentGridSelectionID = reader.Read<string>(),
			movesThisTurn = reader.Read<int>(),
			movedThisTurn = reader.Read<bool>(),
			attackedThisTurn = reader.Read<bool>(),
			cohesionFailed = reader.Read<bool>(),
			attackedBySSUnitLastTurn = reader.Read<bool>(),
			hitFromArtilleryAttack = reader.Read<bool>(),
			outOfSupply = reader.Read<bool>(),
			inSixth = reader.Read<bool>(),
			occupiedModifiers = reader.Read<int>(),
			bonusCohesion = reader.Read<int>(),
			hits = reader.Read<int>(),
			terrainType = reader.Read<TerrainModifier.TerritoryType>(),
			initialEntryPointID = reader.Read<string>(),
			eventPlayedOnSingleTargetID = reader.Read<string>(),
			skorzenyTeamsTargetID = reader.Read<string>(),
			statSourceIDS = reader.ReadList<string>(),
			disposalPhase = reader.Read<GamePhaseManager.GamePhase>()
		};

		// Object initializer assignments run in textual order, so the reads take values from the
		// file in the listed order.
		return data;
	}
}


/// <summary>
/// Save format for GridState. The CardState rule applies here too: five fields in a fixed order
/// that Read must match one for one.
/// </summary>
public class ES2UserType_GridState : ES2Type
{
	public ES2UserType_GridState()
		: base(typeof(GridState))
	{ }

	/// <param name="writer">This is the writer to write data to the file.</param>
	/// <param name="obj">This is the object to write.</param>
	public override void Write(object obj, ES2Writer writer)
	{
		// The cast throws InvalidCastException if obj is not a GridState.
		GridState data = (GridState)obj;

		// Use the Write method to write data into the file.
		writer.Write( data.trafficJamCount );
		writer.Write( data.oneCardMovedOut );
		writer.Write( data.bridgeBlown );
		writer.Write( data.canBypass );
		writer.Write( data.supplyState );
	}

	/// <param name="reader">This is the reader to read data from the file.</param>
	public override object Read(ES2Reader reader)
	{
		// Use the Read method to read every parameter. The Read method is generic so you have to tell which variable type to read.
		GridState data = new GridState()
		{
			trafficJamCount = reader.Read<int>(),
			oneCardMovedOut = reader.Read<bool>(),
			bridgeBlown = reader.Read<bool>(),
			canBypass = reader.Read<bool>(),
			supplyState = reader.Read<SupplyState.SupplyStates>()
		};

		// As with CardState, the order of the initializer here is the order of the reads.
		return data;
	}
}
