using EvviRio.Models;

namespace EvviRio.Interfaces;

/// <summary>
/// An installable item. Install reports failure as false, and Program also maps a thrown exception
/// to Error.
/// </summary>
public interface ISoftware
{
    int AppId { get; }
    string Status { get; set; }
    bool ToDo { get; set; }
    string Name { get; set; }
    SoftwareType SoftwareType { get; set; }

    bool Install();
    bool IsInstalled();
}
