// Stand-in for the Parse SDK's ParseACL: access restricted to one user.
namespace Parse
{
    public class ParseACL
    {
        internal readonly string ownerId;

        public ParseACL(ParseUser owner)
        {
            ownerId = owner.ObjectId;
        }

        internal ParseACL(string ownerId)
        {
            this.ownerId = ownerId;
        }
    }
}
