/*
 * A protobuf-net contract for a server push: a numeric type tag as field 1 and a text payload as
 * field 2, both optional on the wire.
 */
using System.Text;
using ProtoBuf;

/// <summary>
/// The body of a PUSH frame from the server.
/// </summary>
[global::System.Serializable, ProtoContract(Name = @"SCPushMessage")]
public class SCPushMessage : IExtensible
{
    private uint _type;
    private string _data;

    [ProtoMember(1, IsRequired = false, Name = @"type", DataFormat = DataFormat.Default)]
    public uint type
    {
        get => _type;
        set => _type = value;
    }

    [ProtoMember(2, IsRequired = false, Name = @"data", DataFormat = DataFormat.Default)]
    public string data
    {
        get => _data;
        set => _data = value;
    }

    /// <summary>
    /// Holds fields read off the wire that the contract does not name; protobuf-net creates it only
    /// when asked with createIfMissing.
    /// </summary>
    private IExtension extensionObject;

    public IExtension GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

    public override string ToString()
    {
        // A null or empty data prints as an empty value after "data:".
        return new StringBuilder().Append("type:").Append(type.ToString()).Append("\n")
            .Append("data:").Append(!string.IsNullOrEmpty(data) ? data : string.Empty).ToString();
    }
}
