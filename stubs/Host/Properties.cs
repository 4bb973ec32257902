/*
 * Commands for default (indexed) properties and the elements of .NET arrays.
 *   r = index X [indices]            reads X's default property at the indices
 *   index X indices value            sets it
 * An array is reached through the indexer of its rank, made by the bridge; indices count from 0.
 */
internal static unsafe partial class Host
{
    internal static Pocket* Cmd_index(string rest)
    {
        Target(Word(ref rest), out object o, out System.Type t, out tagGCHANDLE* h);
        tagGCHANDLE* indexer = null;
        uint syn;
        NET_FROM_APL call = default(NET_FROM_APL);
        call.members = Module1._FindNetDefaultProp(sd, o, t, &indexer, &syn);
        if (call.members == null)
        {
            Say("no default property");
            return null;
        }
        if (indexer != null)
            Say("through " + Module1.GetSavedObject(indexer).GetType().Name);
        call.obj = indexer != null ? indexer : h;
        return Invoke(&call, rest);
    }
}
