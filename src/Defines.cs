// SystemData.cs imports this namespace but uses nothing from it; declaring it lets the import
// resolve.
namespace Defines
{
}
