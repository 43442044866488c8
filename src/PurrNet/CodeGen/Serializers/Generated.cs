using PurrNet.Packing;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Serializers
{ 

#region EnumSerializers

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_StarQualityType_Serializer
    {
        /// <summary>
        /// Every registration method in this namespace passes the same -1 argument. Keep new types
        /// consistent with it so they are registered alongside the rest.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // The plain writer sends the full enum value. The delta writer is registered
            // separately so an unchanged value can be sent against a baseline rather than resent
            // whole.
            Packer<TOD_StarQualityType>.RegisterWriter(Write);
            DeltaPacker<TOD_StarQualityType>.RegisterWriter(WriteDelta);
            // The same WriteDelta method is registered with both DeltaPacker and
            // NativeDeltaPacker. Any change to its signature or byte layout affects both paths at
            // once.
            NativeDeltaPacker<TOD_StarQualityType>.RegisterWriter(WriteDelta);
            Packer<TOD_StarQualityType>.RegisterReader(Read);
            DeltaPacker<TOD_StarQualityType>.RegisterReader(ReadDelta);
            // Each writer must have a matching reader on the same packer. A reader that consumes a
            // different number of bits than its writer produced desyncs every value that follows
            // in the stream.
            NativeDeltaPacker<TOD_StarQualityType>.RegisterReader(ReadDelta);
        }
    }

#endregion
#region TypeSerializers

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_CycleParameters_Serializer
    {
        /// <summary>
        /// The settings types register the same six packers as the enums, then add an equality
        /// override. The enums are written inside these settings types, so their packers must stay
        /// registered as well.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // The plain Write and Read methods carry the full value, used when no baseline exists
            // yet.
            Packer<TOD_CycleParameters>.RegisterWriter(Write);
            // WriteDelta and ReadDelta pair with a baseline value. Both ends must hold the same
            // baseline, or the decoded settings will differ between clients.
            DeltaPacker<TOD_CycleParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_CycleParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_CycleParameters>.RegisterReader(Read);
            DeltaPacker<TOD_CycleParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_CycleParameters>.RegisterReader(ReadDelta);
            // Equality is overridden only for the settings types and never for the enums, so delta
            // packing can compare whole settings values. Adding a field to a settings type changes
            // what counts as a change, so the writer and reader must change with it.
            PurrEquality.Override<TOD_CycleParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_WorldParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_WorldParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_WorldParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_WorldParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_WorldParameters>.RegisterReader(Read);
            DeltaPacker<TOD_WorldParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_WorldParameters>.RegisterReader(ReadDelta);
            // As with the cycle settings, this override gives world settings value equality for
            // delta comparison.
            PurrEquality.Override<TOD_WorldParameters>();
        }
    }
    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_AtmosphereParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_AtmosphereParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_AtmosphereParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_AtmosphereParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_AtmosphereParameters>.RegisterReader(Read);
            DeltaPacker<TOD_AtmosphereParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_AtmosphereParameters>.RegisterReader(ReadDelta);
            // Atmosphere settings get the same value-equality override as the other settings
            // types.
            PurrEquality.Override<TOD_AtmosphereParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_DayParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_DayParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_DayParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_DayParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_DayParameters>.RegisterReader(Read);
            DeltaPacker<TOD_DayParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_DayParameters>.RegisterReader(ReadDelta);
            // The day settings compare by value so that unchanged days are not re-sent as changes.
            PurrEquality.Override<TOD_DayParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_NightParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_NightParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_NightParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_NightParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_NightParameters>.RegisterReader(Read);
            DeltaPacker<TOD_NightParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_NightParameters>.RegisterReader(ReadDelta);
            // Night settings follow the same rule as day settings. Keep the two in step if either
            // gains fields.
            PurrEquality.Override<TOD_NightParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_SunParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_SunParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_SunParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_SunParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_SunParameters>.RegisterReader(Read);
            DeltaPacker<TOD_SunParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_SunParameters>.RegisterReader(ReadDelta);
            // The sun settings compare by value like every other settings type here.
            PurrEquality.Override<TOD_SunParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_MoonParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_MoonParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_MoonParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_MoonParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_MoonParameters>.RegisterReader(Read);
            DeltaPacker<TOD_MoonParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_MoonParameters>.RegisterReader(ReadDelta);
            // The moon settings compare by value. The moon position enum below is packed on its
            // own and takes no equality override.
            PurrEquality.Override<TOD_MoonParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_MoonPositionType_Serializer
    {
        /// <summary>
        /// Enum packers have no PurrEquality.Override call. Their equality is left as it is.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_MoonPositionType>.RegisterWriter(Write);
            DeltaPacker<TOD_MoonPositionType>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_MoonPositionType>.RegisterWriter(WriteDelta);
            Packer<TOD_MoonPositionType>.RegisterReader(Read);
            DeltaPacker<TOD_MoonPositionType>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_MoonPositionType>.RegisterReader(ReadDelta);
        }
    }
    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_StarParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_StarParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_StarParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_StarParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_StarParameters>.RegisterReader(Read);
            DeltaPacker<TOD_StarParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_StarParameters>.RegisterReader(ReadDelta);
            // The star settings compare by value. The star quality and star position enums keep
            // their own packers.
            PurrEquality.Override<TOD_StarParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_StarsPositionType_Serializer
    {
        /// <summary>
        /// Enum serializer registered outside the region that holds the other enum serializers. Its
        /// placement does not change registration.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_StarsPositionType>.RegisterWriter(Write);
            DeltaPacker<TOD_StarsPositionType>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_StarsPositionType>.RegisterWriter(WriteDelta);
            Packer<TOD_StarsPositionType>.RegisterReader(Read);
            DeltaPacker<TOD_StarsPositionType>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_StarsPositionType>.RegisterReader(ReadDelta);
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_CloudParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_CloudParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_CloudParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_CloudParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_CloudParameters>.RegisterReader(Read);
            DeltaPacker<TOD_CloudParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_CloudParameters>.RegisterReader(ReadDelta);
            // The cloud settings compare by value to drive delta sends.
            PurrEquality.Override<TOD_CloudParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_LightParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_LightParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_LightParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_LightParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_LightParameters>.RegisterReader(Read);
            DeltaPacker<TOD_LightParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_LightParameters>.RegisterReader(ReadDelta);
            // The light settings compare by value to drive delta sends.
            PurrEquality.Override<TOD_LightParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_FogParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_FogParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_FogParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_FogParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_FogParameters>.RegisterReader(Read);
            DeltaPacker<TOD_FogParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_FogParameters>.RegisterReader(ReadDelta);
            // The fog settings compare by value. The fog type enum is packed separately below.
            PurrEquality.Override<TOD_FogParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_FogType_Serializer
    {
        /// <summary>
        /// Packers for the fog mode enum. A reader must accept only values the writer can produce.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_FogType>.RegisterWriter(Write);
            DeltaPacker<TOD_FogType>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_FogType>.RegisterWriter(WriteDelta);
            Packer<TOD_FogType>.RegisterReader(Read);
            DeltaPacker<TOD_FogType>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_FogType>.RegisterReader(ReadDelta);
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_AmbientParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_AmbientParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_AmbientParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_AmbientParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_AmbientParameters>.RegisterReader(Read);
            DeltaPacker<TOD_AmbientParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_AmbientParameters>.RegisterReader(ReadDelta);
            // The ambient settings compare by value. The ambient type enum is packed separately
            // below.
            PurrEquality.Override<TOD_AmbientParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_AmbientType_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_AmbientType>.RegisterWriter(Write);
            DeltaPacker<TOD_AmbientType>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_AmbientType>.RegisterWriter(WriteDelta);
            Packer<TOD_AmbientType>.RegisterReader(Read);
            DeltaPacker<TOD_AmbientType>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_AmbientType>.RegisterReader(ReadDelta);
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_ReflectionParameters_Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_ReflectionParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_ReflectionParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_ReflectionParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_ReflectionParameters>.RegisterReader(Read);
            DeltaPacker<TOD_ReflectionParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_ReflectionParameters>.RegisterReader(ReadDelta);
            // The reflection settings compare by value. The reflection type enum is packed
            // separately below.
            PurrEquality.Override<TOD_ReflectionParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_ReflectionType_Serializer
    {
        /// <summary>
        /// Last registration in the file. Registration order here does not matter, because each
        /// packer is keyed by its own type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_ReflectionType>.RegisterWriter(Write);
            DeltaPacker<TOD_ReflectionType>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_ReflectionType>.RegisterWriter(WriteDelta);
            Packer<TOD_ReflectionType>.RegisterReader(Read);
            DeltaPacker<TOD_ReflectionType>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_ReflectionType>.RegisterReader(ReadDelta);
        }
    }

#endregion
}
