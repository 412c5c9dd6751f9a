/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace NorraRia.Datas.Common.Middleware.Medias.Base;

internal class MediaServiceBase {
    public MediaServiceBase() {
    }
}
