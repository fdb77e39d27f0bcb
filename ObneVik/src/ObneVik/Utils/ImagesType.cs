/*
 * Enum of nine image-type selections, numbered 0 through 8 by declaration order.
 */
using ObneVik.License;

namespace ObneVik.Utils
{
    public enum ImagesType
    {
        AllDiscImages,
        AllDiscImagesExcludeAudio,
        AudioOnly,
        AllImagesAndVhd,
        AllImagesAndVhdAndIscsi,
        BurnEditAvailiableImages,
        DtImages,
        VirtualDisk,
        All
    }
}
