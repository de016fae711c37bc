/*
 * Declares a serializable enumeration of item names that XmlType with IncludeInSchema false keeps
 * out of any schema XmlSerializer produces. Many of the names recur with an is prefix.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        addMediaObjectbase64,
        back,
        dx,
        dy,
        fontFamilyType,
        isDeleted,
        isback,
        isdx,
        isdy,
        isfontFamilyType,
        isisDeleted,
        ismediaUrl,
        isopacity,
        istx,
        isty,
        istype,
        iszIndex,
        opacity,
        rtfData,
        rtfData1,
        tx,
        ty,
        type,
        uniqueID,
        zIndex,
    }

}
