/*
 * Defines a protobuf-net message with three optional fields (a numeric code, a message string and
 * a data string). Unknown fields are kept in an extension object.
 */
using System.Text;
using ProtoBuf;
using System;

[global::System.Serializable, ProtoContract(Name = @"SCCommonMessage")]
public class SCCommonMessage : IExtensible
{
    private uint _code;
    private string _msg;
    private string _data;

    [ProtoMember(1, IsRequired = false, Name = @"code", DataFormat = DataFormat.Default)]
    public uint code
    {
        get => _code;
        set => _code = value;
    }

    [ProtoMember(2, IsRequired = false, Name = @"msg", DataFormat = DataFormat.Default)]
    public string msg
    {
        get => _msg;
        set => _msg = value;
    }

    [ProtoMember(3, IsRequired = false, Name = @"data", DataFormat = DataFormat.Default)]
    public string data
    {
        get => _data;
        set => _data = value;
    }

    /// <summary>
    /// Created only when protobuf-net asks for it, and holds fields that this contract does not
    /// declare.
    /// </summary>
    private IExtension extensionObject;

    public IExtension GetExtensionObject(bool createIfMissing)
        => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

    public override string ToString()
    {
        // Prints the fields as three lines, for example "code:0\nmsg:\ndata:" when both strings
        // are null.
        return new StringBuilder().Append("code:").Append(code.ToString()).Append("\n")
            .Append("msg:").Append(!string.IsNullOrEmpty(msg) ? msg : string.Empty).Append("\n")
            .Append("data:").Append(!string.IsNullOrEmpty(data) ? data : string.Empty).ToString();
    }
}
