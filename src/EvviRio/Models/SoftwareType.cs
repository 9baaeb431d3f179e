/*
 * Categories a settings entry can take, given by name in settings.json.
 */
namespace EvviRio.Models;

public enum SoftwareType
{
    VR,
    Utility,
    Remote
}
