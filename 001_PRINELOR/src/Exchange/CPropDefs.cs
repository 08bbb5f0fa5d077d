/*
 * Shared MAPI property definitions, each built from a numeric property id and its MAPI type, for
 * EWS extended-property calls. OwaSettingsProperty is the binary property that
 * COwaUserConfiguration2010 writes its encoded XML to.
 */
using System;

using Microsoft.Exchange.WebServices.Data;

namespace PRINELOR.Exchange
{
    class CPropDefs
    {
        public static ExtendedPropertyDefinition SubjectProperty = new ExtendedPropertyDefinition(55, MapiPropertyType.String);
        public static ExtendedPropertyDefinition ItemClassProperty = new ExtendedPropertyDefinition(26, MapiPropertyType.String);
        public static ExtendedPropertyDefinition OwaSettingsProperty = new ExtendedPropertyDefinition(31751, MapiPropertyType.Binary);

        public static ExtendedPropertyDefinition CategoriesProperty = new ExtendedPropertyDefinition(31752, MapiPropertyType.Binary);
    }
}
