using System.Collections.Generic;
using HEOExporter.HEOComponent;

namespace HELMediator.ProvideModule
{
    /// <summary>
    /// The Draco compression settings of one component, as the provider keeps them.
    /// </summary>
    public class CHEOInternalDataStorage
    {
        public bool Enabled;
        public int PositionQuantization;
        public int NormalQuantization;
        public int TexCoordQuantization;
        public int ColorQuantization;
    }

    public static class HELDracoProvider
    {
        private static readonly Dictionary<IHEODracoComponent, CHEOInternalDataStorage> s_storage =
            new Dictionary<IHEODracoComponent, CHEOInternalDataStorage>();

        /// <summary>
        /// Keeps the component's settings for the export and reports success.
        /// </summary>
        public static bool Provide(IHEODracoComponent component)
        {
            s_storage[component] = new CHEOInternalDataStorage
            {
                Enabled = component.Enabled,
                PositionQuantization = component.PositionQuantization,
                NormalQuantization = component.NormalQuantization,
                TexCoordQuantization = component.TexCoordQuantization,
                ColorQuantization = component.ColorQuantization,
            };
            return true;
        }
    }
}
