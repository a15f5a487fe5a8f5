using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Welvidor.RevitAPI.ExtStorage
{
	/// <summary>
	/// Wraps an extensible storage entity and tracks unsaved changes.
	/// </summary>
	public class StorageEntity
	{
		/// <summary>
		/// The constructor is private so every instance comes from FromEntity and always holds a
		/// non-null entity.
		/// </summary>
		private StorageEntity()
		{	
		}

		/// <summary>
		/// Creates a wrapper for the given entity.
		/// </summary>
		/// <param name="entity">Entity to wrap.</param>
		/// <returns>The wrapper.</returns>
		public static StorageEntity FromEntity(Entity entity)
		{
			if (entity == null)
			    throw new ArgumentNullException("entity");

			return new StorageEntity() { ApiEntity = entity };
		}

		/// <summary>
		/// The wrapped entity.
		/// </summary>
		public Entity ApiEntity { get; private set; }

		/// <summary>
		/// True when field values have changed since the last save.
		/// </summary>
		public Boolean ChangesPending { get; private set;}

		/// <summary>
		/// Writes the entity to the element if changes are pending.
		/// </summary>
		/// <param name="targetElement">Element to write to.</param>
		public void SaveTo(Autodesk.Revit.DB.Element targetElement)
		{
			this.SaveTo(targetElement, false);
		}

		/// <summary>
		/// Writes the entity to the element if changes are pending or a save is forced.
		/// </summary>
		/// <param name="targetElement">Element to write to.</param>
		/// <param name="forceSave">Write even without pending changes.</param>
		public void SaveTo(Autodesk.Revit.DB.Element targetElement, Boolean forceSave)
		{
			// ChangesPending is only reset after SetEntity returns, so if the write throws the
			// changes stay pending and a later SaveTo will try again.
			if (forceSave || this.ChangesPending)
			{
				targetElement.SetEntity(this.ApiEntity);
				this.ChangesPending = false;
			}
		}

		/// <summary>
		/// Sets the value of the named field if it differs from the current value.
		/// </summary>
		/// <typeparam name="T">Field value type.</typeparam>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="newValue">New value.</param>
		public void SetFieldValue<T>(String fieldName, T newValue)
		{
			// The field is looked up on the wrapped entity's own schema by name.
			var field = this.ApiEntity.Schema.GetField(fieldName);

			this.SetFieldValue<T>(field, newValue);
		}
		
		/// <summary>
		/// Sets the value of the field if it differs from the current value.
		/// </summary>
		/// <typeparam name="T">Field value type.</typeparam>
		/// <param name="targetField">Field to set.</param>
		/// <param name="newValue">New value.</param>
		public void SetFieldValue<T>(Field targetField, T newValue)
		{
			// Setting a field to its current value is skipped, so repeated identical sets never
			// mark the wrapper dirty or cause a write on the next plain SaveTo.
			if (this.ValueUpdateNeeded(targetField, newValue))
			{
				this.ApiEntity.Set<T>(targetField, newValue);
				this.ChangesPending = true;
			}
		}

		/// <summary>
		/// Comparison goes through an equality comparer built for this field rather than object
		/// equality, so a value equal to the stored one leaves the entity untouched and
		/// ChangesPending unchanged.
		/// </summary>
		private Boolean ValueUpdateNeeded(Field targetField, Object newValue)
		{
			var comparer = new EntityFieldValueEqualityComparer(targetField);
			var oldValue = this.ApiEntity.GetFieldValue(targetField);

			return (comparer.Equals(newValue, oldValue) == false);
		}
	}
}
