/*
 * Registers the two time zone model types as Realm's default schema types when the module is
 * initialized.
 */
using System;
internal class RealmModuleInitializer
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    public static void Initialize()
    {
        Realms.Schema.RealmSchema.AddDefaultTypes(new Type[] { typeof(global::TimeZoneConverter.Database.FromTimeZoneInfo), typeof(global::TimeZoneConverter.Database.ToTimeZoneInfo), });
    }
}
