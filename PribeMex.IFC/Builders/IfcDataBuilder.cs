/*
 * Loads an IFC file with GeometryGym's DatabaseIfc and flattens it into element records for each
 * project or product entity and parameter records for their single-value properties.
 * RunDataCollection must run first, because it creates the lists that the private methods fill,
 * and each parameter points back to its element through ElementStepId.
 */
using GeometryGym.Ifc;
using GeometryGym.STEP;
using PribeMex.IFC.Models;
using PribeMex.Lib.Dto;

namespace PribeMex.IFC.Builders
{
	/// <summary>
	/// Builder for collecting IFC elements and corresponding parameters
	/// </summary>
	internal class IfcDataBuilder
	{
		private List<BaseModel>? _elements;
		private List<BaseModel>? _properties;
		private readonly string _filepath;

		public IfcDataBuilder(string filepath)
		{
			_filepath = filepath;
		}

		public IfcFileModel RunDataCollection()
		{
			// New lists are created on each call, so running the builder again gives a fresh
			// result instead of appending to the last one.
			_elements = new List<BaseModel>();
			_properties = new List<BaseModel>();
			var db = new DatabaseIfc(_filepath);
			ExtractIfcElementsAndParameters(db);
			return new IfcFileModel { Filepath = _filepath, Elements = _elements, ElementParameters = _properties };
		}


		private void ExtractIfcElementsAndParameters(DatabaseIfc db)
		{
			foreach (var baseClass in db)
			{
				// Only IfcProject and IfcProduct entities match, and any other entity in the
				// database adds nothing here.
				switch (baseClass)
				{
					case IfcProject ifcProject:
						ExtractIfcParameters(ifcProject);
						_elements.Add(new IfcElementModel
						{
							StepId = ifcProject.StepId,
							GlobalId = ifcProject.GlobalId,
							Name = ifcProject.Name,
							Category = ifcProject.StepClassName
						});
						break;
					case IfcProduct ifcProduct:
						ExtractIfcParameters(ifcProduct);
						_elements.Add(new IfcElementModel
						{
							StepId = ifcProduct.StepId,
							GlobalId = ifcProduct.GlobalId,
							Name = ifcProduct.Name,
							Category = ifcProduct.StepClassName
						});
						break;
				}
			}
		}

		private void ExtractIfcParameters(IfcObjectDefinition objDef)
		{
			var propertyItems = new HashSet<IfcElementParameterModel>();
			var defProperties = new List<IfcRelDefinesByProperties>();

			// Any other object definition leaves the relation list empty and adds no parameters.
			if (objDef is IfcProduct ifcProduct) defProperties = ifcProduct.IsDefinedBy.ToList();
			else if (objDef is IfcProject ifcProject) defProperties = ifcProject.IsDefinedBy.ToList();

			foreach (var pDef in defProperties)
			{
				foreach (var propDef in pDef.RelatingPropertyDefinition.ToList())
				{
					// Only property sets are read, so other definition kinds such as quantity sets
					// contribute nothing.
					if (propDef is IfcPropertySet ifcPropertySet)
					{
						foreach (var property in ifcPropertySet.HasProperties)
						{
							switch (property.Value)
							{
								case IfcPropertySingleValue propertySingleValue:
									propertyItems.Add(AddSinglePropertyItem(objDef, propertySingleValue, propDef));
									break;
								// Complex properties are opened one level deep: their nested
								// single values are filed under the outer property set's name, and
								// other nested kinds are dropped.
								case IfcComplexProperty propertyComplexProperty:
									{
										foreach (var nestedProperty in propertyComplexProperty.HasProperties)
										{
											if (nestedProperty.Value is IfcPropertySingleValue propertySingleValue)
											{
												propertyItems.Add(AddSinglePropertyItem(objDef, propertySingleValue, propDef));
											}
										}

										break;
									}
							}
						}
					}
				}
			}

			// Add all properties
			_properties!.AddRange(propertyItems);
		}

		/// <summary>
		/// Value is null when the property has no nominal value.
		/// </summary>
		private IfcElementParameterModel AddSinglePropertyItem(IfcObjectDefinition element, IfcPropertySingleValue propertyValue, IfcPropertySetDefinition ifcPropertySetDefinition)
		{
			return new IfcElementParameterModel
			{
				StepId = propertyValue.StepId,
				PropertySetName = ifcPropertySetDefinition.Name,
				Name = propertyValue.Name,
				Value = propertyValue.NominalValue?.ValueString,
				ElementStepId = element.StepId
			};
		}
	}
}
