using System.Windows.Forms;
using System.IO.MemoryMappedFiles;
using static WallDesigner.CommonInterface;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace WallDesigner
{
    /// <summary>
    /// Member names are likely persisted, so renaming or reordering may break saved data.
    /// </summary>
    public enum DeviceType
    {
        x4,
        dL8,
        fx4
    }
}
