/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace Race_Hub_Scripts.Services.SimData {

internal class Enums {}
}
