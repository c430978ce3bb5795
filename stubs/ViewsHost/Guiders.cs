// Stand-in for the host application's types that the desktop views (part 002) name.

namespace NINA.MGEN2
{
    /// <summary>An MGEN-2 guide camera connection.</summary>
    public class MGEN
    {
    }
}

namespace NINA.Equipment.Equipment.MyGuider
{
    /// <summary>The MGEN guider; MGen is the connection of the model it found (MGEN-2 or MGEN-3).</summary>
    public class MGENGuider
    {
        public object? MGen { get; set; }
    }
}
