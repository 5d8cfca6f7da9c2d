/*
 * Plain data holders for a dated list of weapons with name, role, image and link fields, wrapped
 * in a result that carries an ok flag.
 */
namespace QuadaZo
{
    internal sealed class MetaWeapon
    {
        public string name;
        public string role;
        public string image;
        public string sourceImage;
        public string url;
    }

    internal sealed class MetaSnapshot
    {
        public string updated;
        public MetaWeapon[] weapons;
    }

    internal sealed class MetaResult
    {
        public bool ok;
        public MetaSnapshot snapshot;
    }
}
