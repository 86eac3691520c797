// The studio's JSON namespace, named by a using; nothing from it is used.
namespace JALVANEXJson
{
}
