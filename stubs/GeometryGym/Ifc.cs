// Stand-in for GeometryGym's IFC reader (not served): the IFC entities read from a STEP exchange file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GeometryGym.STEP;

namespace GeometryGym.Ifc
{
	/// <summary>
	/// The instances of one IFC file, enumerated in step id order. Projects, products, property
	/// sets, properties and property relations get their own classes; anything else is a plain
	/// BaseClassIfc carrying its class name.
	/// </summary>
	public class DatabaseIfc : IEnumerable<BaseClassIfc>
	{
		private readonly SortedDictionary<int, BaseClassIfc> _entities = new SortedDictionary<int, BaseClassIfc>();

		/// <summary>
		/// This stub reads the file only as STEP text. GeometryGym's DatabaseIfc also opens other
		/// IFC encodings such as ifcXML.
		/// </summary>
		public DatabaseIfc(string fileName)
		{
			foreach (var instance in new StepFile(File.ReadAllText(fileName)).Instances)
			{
				if (_entities.ContainsKey(instance.Key)) throw new FormatException($"STEP: #{instance.Key} is defined twice");
				var entity = BaseClassIfc.Create(instance.Value.Name);
				entity.StepId = instance.Key;
				entity.Args = instance.Value.Args;
				entity.Database = this;
				_entities.Add(instance.Key, entity);
			}
			// IsDefinedBy is the inverse of the relations' RelatedObjects.
			foreach (var rel in _entities.Values.OfType<IfcRelDefinesByProperties>())
				foreach (var obj in rel.RelatedObjects)
					obj.DefinedBy.Add(rel);
		}

		internal BaseClassIfc this[int stepId] => _entities.TryGetValue(stepId, out var e) ? e : null;

		public IEnumerator<BaseClassIfc> GetEnumerator() => _entities.Values.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class BaseClassIfc : STEPEntity
	{
		// IFC2x3 and IFC4 classes derived from IfcProduct (abstract ones too, as older files use some).
		private static readonly string[] ProductClasses = (
			"IfcProduct IfcElement IfcBuildingElement IfcBuiltElement IfcBuildingElementProxy IfcBeam IfcBeamStandardCase " +
			"IfcColumn IfcColumnStandardCase IfcWall IfcWallStandardCase IfcWallElementedCase IfcSlab IfcSlabStandardCase " +
			"IfcSlabElementedCase IfcDoor IfcDoorStandardCase IfcWindow IfcWindowStandardCase IfcStair IfcStairFlight " +
			"IfcRamp IfcRampFlight IfcRoof IfcRailing IfcCovering IfcCurtainWall IfcPlate IfcPlateStandardCase IfcMember " +
			"IfcMemberStandardCase IfcFooting IfcPile IfcChimney IfcShadingDevice IfcBuildingElementPart " +
			"IfcBuildingElementComponent IfcElementComponent IfcReinforcingElement IfcReinforcingBar IfcReinforcingMesh " +
			"IfcTendon IfcTendonAnchor IfcDiscreteAccessory IfcFastener IfcMechanicalFastener IfcVibrationIsolator " +
			"IfcElementAssembly IfcFeatureElement IfcFeatureElementSubtraction IfcFeatureElementAddition IfcOpeningElement " +
			"IfcOpeningStandardCase IfcVoidingFeature IfcProjectionElement IfcSurfaceFeature IfcFurnishingElement " +
			"IfcFurniture IfcSystemFurnitureElement IfcTransportElement IfcVirtualElement IfcCivilElement " +
			"IfcGeographicElement IfcEquipmentElement IfcElectricalElement IfcDistributionElement " +
			"IfcDistributionControlElement IfcDistributionFlowElement IfcDistributionChamberElement IfcFlowSegment " +
			"IfcFlowFitting IfcFlowTerminal IfcFlowController IfcFlowMovingDevice IfcFlowStorageDevice " +
			"IfcFlowTreatmentDevice IfcEnergyConversionDevice IfcAirTerminal IfcAirTerminalBox IfcDuctSegment " +
			"IfcDuctFitting IfcDuctSilencer IfcDamper IfcPipeSegment IfcPipeFitting IfcValve IfcPump IfcFan IfcBoiler " +
			"IfcChiller IfcCoil IfcCompressor IfcCondenser IfcCoolingTower IfcHeatExchanger IfcHumidifier IfcTank " +
			"IfcFilter IfcFlowMeter IfcSpaceHeater IfcUnitaryEquipment IfcBurner IfcEngine IfcMotorConnection " +
			"IfcTransformer IfcGenerator IfcSensor IfcController IfcAlarm IfcActuator IfcFlowInstrument " +
			"IfcUnitaryControlElement IfcCableSegment IfcCableCarrierSegment IfcCableFitting IfcCableCarrierFitting " +
			"IfcLightFixture IfcLamp IfcOutlet IfcSwitchingDevice IfcProtectiveDevice IfcProtectiveDeviceTrippingUnit " +
			"IfcJunctionBox IfcElectricDistributionBoard IfcElectricAppliance IfcElectricMotor IfcElectricGenerator " +
			"IfcElectricFlowStorageDevice IfcElectricTimeControl IfcAudioVisualAppliance IfcCommunicationsAppliance " +
			"IfcMedicalDevice IfcSanitaryTerminal IfcWasteTerminal IfcStackTerminal IfcFireSuppressionTerminal " +
			"IfcInterceptor IfcSolarDevice IfcEvaporativeCooler IfcEvaporator IfcSpatialElement " +
			"IfcSpatialStructureElement IfcSite IfcBuilding IfcBuildingStorey IfcSpace IfcExternalSpatialElement " +
			"IfcSpatialZone IfcAnnotation IfcGrid IfcPositioningElement IfcAlignment IfcPort IfcDistributionPort IfcProxy " +
			"IfcStructuralItem IfcStructuralMember IfcStructuralCurveMember IfcStructuralCurveMemberVarying " +
			"IfcStructuralSurfaceMember IfcStructuralSurfaceMemberVarying IfcStructuralConnection " +
			"IfcStructuralPointConnection IfcStructuralCurveConnection IfcStructuralSurfaceConnection " +
			"IfcStructuralActivity IfcStructuralAction IfcStructuralPointAction IfcStructuralLinearAction " +
			"IfcStructuralCurveAction IfcStructuralPlanarAction IfcStructuralSurfaceAction IfcStructuralReaction " +
			"IfcStructuralPointReaction IfcStructuralCurveReaction IfcStructuralSurfaceReaction").Split(' ');

		private static readonly Dictionary<string, string> ClassNames = ProductClasses
			.Concat(new[] { "IfcProject", "IfcRelDefinesByProperties", "IfcPropertySet", "IfcPropertySingleValue", "IfcComplexProperty" })
			.ToDictionary(x => x.ToUpperInvariant());

		public DatabaseIfc Database { get; internal set; }

		internal static BaseClassIfc Create(string name)
		{
			ClassNames.TryGetValue(name, out var className);
			BaseClassIfc entity;
			switch (className)
			{
				case null: entity = new BaseClassIfc(); break;
				case "IfcProject": entity = new IfcProject(); break;
				case "IfcRelDefinesByProperties": entity = new IfcRelDefinesByProperties(); break;
				case "IfcPropertySet": entity = new IfcPropertySet(); break;
				case "IfcPropertySingleValue": entity = new IfcPropertySingleValue(); break;
				case "IfcComplexProperty": entity = new IfcComplexProperty(); break;
				// In this stub every IfcProduct subtype listed above becomes a plain IfcProduct,
				// and any class not listed becomes a plain BaseClassIfc. GeometryGym instead
				// builds a class for each entity, such as IfcWall. Here only StepClassName keeps
				// the real class name.
				default: entity = new IfcProduct(); break;
			}
			entity.StepClassName = className ?? name;
			return entity;
		}

		internal object Arg(int index) => index < Args.Count ? Args[index] : null;

		internal string Text(int index) => Arg(index) as string;

		/// <summary>The entities one attribute refers to, whether it holds one reference or a list.</summary>
		internal IEnumerable<T> Refs<T>(int index) where T : BaseClassIfc
		{
			var value = Arg(index);
			var refs = value is StepRef single ? new object[] { single } : value as IEnumerable<object> ?? new object[0];
			return refs.OfType<StepRef>().Select(r => Database[r.Id]).OfType<T>();
		}

		/// <summary>Properties by name; a name that comes again in the same list is dropped.</summary>
		internal Dictionary<string, IfcProperty> Properties(int index)
		{
			var properties = new Dictionary<string, IfcProperty>();
			foreach (var property in Refs<IfcProperty>(index))
				if (property.Name != null && !properties.ContainsKey(property.Name))
					properties.Add(property.Name, property);
			return properties;
		}
	}

	public class IfcRoot : BaseClassIfc
	{
		public string GlobalId => Text(0);
		public string Name => Text(2);
	}

	public class IfcObjectDefinition : IfcRoot
	{
		internal readonly List<IfcRelDefinesByProperties> DefinedBy = new List<IfcRelDefinesByProperties>();
		public IEnumerable<IfcRelDefinesByProperties> IsDefinedBy => DefinedBy;
	}

	public class IfcProject : IfcObjectDefinition { }

	public class IfcProduct : IfcObjectDefinition { }

	public class IfcRelDefinesByProperties : IfcRoot
	{
		public IEnumerable<IfcObjectDefinition> RelatedObjects => Refs<IfcObjectDefinition>(4);
		public IEnumerable<IfcPropertySetDefinition> RelatingPropertyDefinition => Refs<IfcPropertySetDefinition>(5);
	}

	public class IfcPropertySetDefinition : IfcRoot { }

	public class IfcPropertySet : IfcPropertySetDefinition
	{
		public Dictionary<string, IfcProperty> HasProperties => Properties(4);
	}

	public class IfcProperty : BaseClassIfc
	{
		public string Name => Text(0);
	}

	public class IfcPropertySingleValue : IfcProperty
	{
		public IfcValue NominalValue => Arg(2) is StepTyped typed ? new IfcValue(typed) : null;
	}

	public class IfcComplexProperty : IfcProperty
	{
		public Dictionary<string, IfcProperty> HasProperties => Properties(3);
	}

	/// <summary>A typed value such as IFCLABEL('x') or IFCLENGTHMEASURE(2.5).</summary>
	public class IfcValue
	{
		public string ValueString { get; }

		internal IfcValue(StepTyped typed)
		{
			switch (typed.Args.Count > 0 ? typed.Args[0] : null)
			{
				case double d: ValueString = d.ToString(CultureInfo.InvariantCulture); break;
				case StepEnum e: ValueString = e.Value == "T" ? "True" : e.Value == "F" ? "False" : e.Value; break;
				case object o: ValueString = o.ToString(); break;
			}
		}
	}
}
