/*
 * A property attribute that routes editing to FilePathArgumentEditor through its base type. It
 * carries the IncludeFiles option that editor reads, which defaults to false.
 */
using System;
using Privobex.Web.Plans.ArgumentEditors;

namespace Privobex.Web.Plans.ArgumentEditors
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    [Obsolete("Use FieldEditMode; OperationArgumentEditor are not used by Otter 3.0 or BuildMaster 6.3")]
    public sealed class FilePathEditorAttribute : CustomEditorAttribute
    {
        public FilePathEditorAttribute() : base(typeof(FilePathArgumentEditor)) { }
        public bool IncludeFiles { get; set; }
    }
}
