/*
 * Declares two enums with implicit zero-based values, so for example Load is 0 and Splash is 5.
 */
namespace Catch_Me_If_You_Can
{
    enum state
    {
        Load,
        Title,
        Play,
        Help,
        MIROVIA,
        Splash
    }

    enum tile_type
    {
        Regular,
        Vault,
        Kill,
        Duck
    }
}
