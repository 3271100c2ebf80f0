/*
 * Gives access to one precursor table inside a FlatBuffers buffer, and the helpers to build one.
 * The table has seven fields in fixed slots: float vectors of correlations, areas and transition
 * m/z, two integer counts, an isolation width and a name string. The builder cannot nest objects,
 * so the three vectors and the name string must be created before StartFBTDIAPrecursor or
 * CreateFBTDIAPrecursor, and their offsets stored afterwards. Readers get a table from
 * FBTDIAFile.Precursors or GetRootAsFBTDIAPrecursor and read each field on demand. A field that
 * was never written reads as 0, an empty vector or null.
 */
namespace FBTDIA
{

using global::System;
using global::System.Collections.Generic;
using global::Google.FlatBuffers;

public struct FBTDIAPrecursor : IFlatbufferObject
{
  /// <summary>
  /// Holds the table position and its buffer. Every accessor reads relative to it, so a default
  /// struct has no buffer until __init runs.
  /// </summary>
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static FBTDIAPrecursor GetRootAsFBTDIAPrecursor(ByteBuffer _bb) { return GetRootAsFBTDIAPrecursor(_bb, new FBTDIAPrecursor()); }
  public static FBTDIAPrecursor GetRootAsFBTDIAPrecursor(ByteBuffer _bb, FBTDIAPrecursor obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public FBTDIAPrecursor __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
  /// <summary>
  /// Vtable slot 4 is field 0. __offset returns 0 when the field is absent, so any index then reads
  /// 0. Elements are 4-byte floats, so element j sits at the vector start plus j*4, and j is not
  /// range-checked.
  /// </summary>
  public float Correlations(int j) { int o = __p.__offset(4); return o != 0 ? __p.bb.GetFloat(__p.__vector(o) + j * 4) : (float)0; }
  public int CorrelationsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
  public ArraySegment<byte>? GetCorrelationsBytes() { return __p.__vector_as_arraysegment(4); }
  /// <summary>
  /// Copies the values into a new float array, while GetCorrelationsBytes gives the raw bytes as a
  /// segment, or null when the field is absent.
  /// </summary>
  public float[] GetCorrelationsArray() { return __p.__vector_as_array<float>(4); }
  /// <summary>
  /// Slot 6 is field 1, with the same layout and absent-field behaviour as Correlations.
  /// </summary>
  public float Areas(int j) { int o = __p.__offset(6); return o != 0 ? __p.bb.GetFloat(__p.__vector(o) + j * 4) : (float)0; }
  public int AreasLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
  public ArraySegment<byte>? GetAreasBytes() { return __p.__vector_as_arraysegment(6); }
  public float[] GetAreasArray() { return __p.__vector_as_array<float>(6); }
  /// <summary>
  /// Slot 8 is field 2, holding transition m/z values as single-precision floats.
  /// </summary>
  public float TransitionsMz(int j) { int o = __p.__offset(8); return o != 0 ? __p.bb.GetFloat(__p.__vector(o) + j * 4) : (float)0; }
  public int TransitionsMzLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
  public ArraySegment<byte>? GetTransitionsMzBytes() { return __p.__vector_as_arraysegment(8); }
  public float[] GetTransitionsMzArray() { return __p.__vector_as_array<float>(8); }
  /// <summary>
  /// Scalars sit inline in the table at the slot offset from the table start, not behind a vector.
  /// Slots 10 to 14 hold fields 3 to 5, and an absent slot reads as 0.
  /// </summary>
  public int NumTransitions { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int NumNeighbors { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public float IsolationWidth { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : (float)0; } }
  /// <summary>
  /// Slot 16 points to a string that __string decodes as UTF-8. An unset name reads as null, not as
  /// an empty string.
  /// </summary>
  public String Name { get { int o = __p.__offset(16); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public ArraySegment<byte>? GetNameBytes() { return __p.__vector_as_arraysegment(16); }
  public byte[] GetNameArray() { return __p.__vector_as_array<byte>(16); }

  /// <summary>
  /// Writes all seven fields in one call, and the vector and string offsets must already exist in
  /// this builder. Fields left at their defaults (0, 0.0 or a default offset) are skipped unless
  /// the builder forces defaults, and read back as that same default.
  /// </summary>
  public static Offset<FBTDIAPrecursor> CreateFBTDIAPrecursor(FlatBufferBuilder builder,
      VectorOffset correlationsOffset = default(VectorOffset),
      VectorOffset areasOffset = default(VectorOffset),
      VectorOffset transitions_mzOffset = default(VectorOffset),
      int num_transitions = 0,
      int num_neighbors = 0,
      float isolation_width = 0.0f,
      StringOffset nameOffset = default(StringOffset)) {
    // Reserves seven slots to match the seven Add calls. The order of the calls below only changes
    // the byte layout, since each value goes to its own slot.
    builder.StartTable(7);
    FBTDIAPrecursor.AddName(builder, nameOffset);
    FBTDIAPrecursor.AddIsolationWidth(builder, isolation_width);
    FBTDIAPrecursor.AddNumNeighbors(builder, num_neighbors);
    FBTDIAPrecursor.AddNumTransitions(builder, num_transitions);
    FBTDIAPrecursor.AddTransitionsMz(builder, transitions_mzOffset);
    FBTDIAPrecursor.AddAreas(builder, areasOffset);
    FBTDIAPrecursor.AddCorrelations(builder, correlationsOffset);
    return FBTDIAPrecursor.EndFBTDIAPrecursor(builder);
  }

  public static void StartFBTDIAPrecursor(FlatBufferBuilder builder) { builder.StartTable(7); }
  public static void AddCorrelations(FlatBufferBuilder builder, VectorOffset correlationsOffset) { builder.AddOffset(0, correlationsOffset.Value, 0); }
  /// <summary>
  /// Floats are added from last to first so they read in array order. The Block variant copies the
  /// whole array in one call instead.
  /// </summary>
  public static VectorOffset CreateCorrelationsVector(FlatBufferBuilder builder, float[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddFloat(data[i]); return builder.EndVector(); }
  public static VectorOffset CreateCorrelationsVectorBlock(FlatBufferBuilder builder, float[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  /// <summary>
  /// For adding elements one at a time: the caller must then add exactly numElems floats, last
  /// first, and call EndVector on the builder.
  /// </summary>
  public static void StartCorrelationsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddAreas(FlatBufferBuilder builder, VectorOffset areasOffset) { builder.AddOffset(1, areasOffset.Value, 0); }
  public static VectorOffset CreateAreasVector(FlatBufferBuilder builder, float[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddFloat(data[i]); return builder.EndVector(); }
  public static VectorOffset CreateAreasVectorBlock(FlatBufferBuilder builder, float[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartAreasVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddTransitionsMz(FlatBufferBuilder builder, VectorOffset transitionsMzOffset) { builder.AddOffset(2, transitionsMzOffset.Value, 0); }
  public static VectorOffset CreateTransitionsMzVector(FlatBufferBuilder builder, float[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddFloat(data[i]); return builder.EndVector(); }
  public static VectorOffset CreateTransitionsMzVectorBlock(FlatBufferBuilder builder, float[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartTransitionsMzVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddNumTransitions(FlatBufferBuilder builder, int numTransitions) { builder.AddInt(3, numTransitions, 0); }
  public static void AddNumNeighbors(FlatBufferBuilder builder, int numNeighbors) { builder.AddInt(4, numNeighbors, 0); }
  /// <summary>
  /// The default given is 0.0, so a width of exactly zero is not stored and reads back as 0.
  /// </summary>
  public static void AddIsolationWidth(FlatBufferBuilder builder, float isolationWidth) { builder.AddFloat(5, isolationWidth, 0.0); }
  public static void AddName(FlatBufferBuilder builder, StringOffset nameOffset) { builder.AddOffset(6, nameOffset.Value, 0); }
  public static Offset<FBTDIAPrecursor> EndFBTDIAPrecursor(FlatBufferBuilder builder) {
    // EndObject writes the vtable and returns the table offset, which
    // FBTDIAFile.CreatePrecursorsVector can then collect.
    int o = builder.EndTable();
    return new Offset<FBTDIAPrecursor>(o);
  }
};


}
