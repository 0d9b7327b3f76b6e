using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace drvletcore {
    /// <summary>
    /// Provides metadata to the default <see cref="TypeDescriptionProvider"/> by substituting an
    /// abstract type for a concrete type.
    /// </summary>
    /// <typeparam name="TAbstract">The type to retrieve attribute and designer information for.</typeparam>
    /// <typeparam name="TBase">The type to actually use for metadata and instance creation.</typeparam>
    public class AbstractControlDescriptionProvider<TAbstract, TBase> : TypeDescriptionProvider {
        /// <summary>
        /// The provider for TAbstract is wrapped, so all requests except the two overrides below go
        /// through its original handling.
        /// </summary>
        public AbstractControlDescriptionProvider()
            : base(TypeDescriptor.GetProvider(typeof(TAbstract))) {
        }

        /// <summary>
        /// Reflection and designer code see TBase for TAbstract, which lets an abstract type be
        /// designed through a concrete base.
        /// </summary>
        public override Type GetReflectionType(Type objectType, object? instance) {
            if (objectType == typeof(TAbstract)) {
                return typeof(TBase);
            }

            return base.GetReflectionType(objectType, instance);
        }

        /// <summary>
        /// A request to create TAbstract actually builds TBase, because an abstract type cannot be
        /// created.
        /// </summary>
        public override object? CreateInstance(IServiceProvider? provider, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)] Type objectType, Type[]? argTypes, object[]? args) {
            if (objectType == typeof(TAbstract)) {
                objectType = typeof(TBase);
            }

            return base.CreateInstance(provider, objectType, argTypes, args);
        }
    }
} // drvletcore
