/*
 * Reads and writes the root table of a FlatBuffers buffer whose only field is a vector of
 * precursor tables. To write one, build every precursor first and gather their offsets into a
 * vector with one of the vector helpers. Then pass that vector to CreateFBTDIAFile, or to the
 * Start/Add/End methods, and finish the buffer. To read one, call GetRootAsFBTDIAFile on the
 * finished bytes and walk the precursors by index up to PrecursorsLength.
 */
namespace FBTDIA
{

using global::System;
using global::System.Collections.Generic;
using global::Google.FlatBuffers;

public struct FBTDIAFile : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static FBTDIAFile GetRootAsFBTDIAFile(ByteBuffer _bb) { return GetRootAsFBTDIAFile(_bb, new FBTDIAFile()); }
  /// <summary>
  /// The four bytes at the buffer position hold the root table's offset relative to that position,
  /// so the table starts at their sum.
  /// </summary>
  public static FBTDIAFile GetRootAsFBTDIAFile(ByteBuffer _bb, FBTDIAFile obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public FBTDIAFile __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Each vector element is a 4-byte offset that __indirect follows to a precursor table. The
  /// method returns null when the field was never written, and j is not checked against
  /// PrecursorsLength.
  /// </summary>
  public FBTDIAPrecursor? Precursors(int j) { int o = __p.__offset(4); return o != 0 ? (FBTDIAPrecursor?)(new FBTDIAPrecursor()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int PrecursorsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<FBTDIAFile> CreateFBTDIAFile(FlatBufferBuilder builder,
      VectorOffset precursorsOffset = default(VectorOffset)) {
    builder.StartTable(1);
    FBTDIAFile.AddPrecursors(builder, precursorsOffset);
    return FBTDIAFile.EndFBTDIAFile(builder);
  }

  public static void StartFBTDIAFile(FlatBufferBuilder builder) { builder.StartTable(1); }
  public static void AddPrecursors(FlatBufferBuilder builder, VectorOffset precursorsOffset) { builder.AddOffset(0, precursorsOffset.Value, 0); }
  /// <summary>
  /// The builder writes back to front, so offsets are added from last to first to read back in
  /// array order.
  /// </summary>
  public static VectorOffset CreatePrecursorsVector(FlatBufferBuilder builder, Offset<FBTDIAPrecursor>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static VectorOffset CreatePrecursorsVectorBlock(FlatBufferBuilder builder, Offset<FBTDIAPrecursor>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartPrecursorsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<FBTDIAFile> EndFBTDIAFile(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<FBTDIAFile>(o);
  }
  public static void FinishFBTDIAFileBuffer(FlatBufferBuilder builder, Offset<FBTDIAFile> offset) { builder.Finish(offset.Value); }
  /// <summary>
  /// The buffer gets a 4-byte length in front, which a reader has to skip before calling
  /// GetRootAsFBTDIAFile.
  /// </summary>
  public static void FinishSizePrefixedFBTDIAFileBuffer(FlatBufferBuilder builder, Offset<FBTDIAFile> offset) { builder.FinishSizePrefixed(offset.Value); }
};


}
