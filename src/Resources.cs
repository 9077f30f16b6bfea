/*
 * Gives access to one localized string through a ResourceManager that is created on first use. An
 * optional culture override is passed on to every lookup.
 */
namespace PhysCoop {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        /// <summary>
        /// Stays null until the ResourceManager property is first read.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// When null, GetString falls back to the current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    // Resources are looked up under this base name in the assembly that defines
                    // this class.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ookii.Collections.Generic.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The priority queue is empty..
        /// </summary>
        internal static string EmptyPriorityQueueError {
            get {
                // Looks the key up on each read, so a culture change applies at once. If no
                // matching resource set exists, GetString throws MissingManifestResourceException.
                return ResourceManager.GetString("EmptyPriorityQueueError", resourceCulture);
            }
        }
    }
}
