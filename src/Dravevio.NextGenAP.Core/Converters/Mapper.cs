namespace Dravevio.NextGenAP.Core.Converters
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    #endregion

    /// <summary>
    ///     A converter that the <see cref="Mapper{TSource,TTarget}" /> finds in an assembly.
    /// </summary>
    /// <typeparam name="TSource">The source type.</typeparam>
    /// <typeparam name="TTarget">The target type.</typeparam>
    public interface IMapperConverter<in TSource, out TTarget>
    {
        /// <summary>
        ///     Converts the source, using the mapper's properties (templates, sections).
        /// </summary>
        TTarget Convert(TSource source, IDictionary<string, object> properties);
    }

    /// <summary>
    ///     Converts objects with the <see cref="IMapperConverter{TSource,TTarget}" /> of a given assembly.
    /// </summary>
    /// <typeparam name="TSource">The source type.</typeparam>
    /// <typeparam name="TTarget">The target type.</typeparam>
    public class Mapper<TSource, TTarget>
    {
        private readonly IMapperConverter<TSource, TTarget> converter;

        /// <summary>
        ///     Initializes a new instance with the converter found in the assembly.
        /// </summary>
        /// <param name="assembly">The assembly that holds the converter.</param>
        public Mapper(Assembly assembly)
        {
            var type = assembly.GetExportedTypes().FirstOrDefault(
                t => !t.IsAbstract && typeof(IMapperConverter<TSource, TTarget>).IsAssignableFrom(t));
            if (type == null)
            {
                throw new InvalidOperationException(
                    $"No converter from {typeof(TSource).Name} to {typeof(TTarget).Name} in {assembly.GetName().Name}.");
            }

            this.converter = (IMapperConverter<TSource, TTarget>)Activator.CreateInstance(type);
        }

        /// <summary>
        ///     Gets the properties handed to the converter.
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>
        ///     Converts the source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The converted object.</returns>
        public TTarget ConvertFrom(TSource source)
        {
            return this.converter.Convert(source, this.Properties);
        }
    }
}
