/*
 * Wraps another file so it appears inside a View: the address is translated once through the
 * view's RelativePathOf, and the parent is rewrapped as a Directory of the same view. All other
 * file operations go straight to the wrapped file. Serialization passes this wrapper to the shared
 * default serializer.
 */
using System.IO;
using Lanrotor.Common.FileSystem.Internal;

namespace Lanrotor.Common.FileSystem.VirtualView
{
   internal struct File : IFile
   {
      private readonly View _view;
      private readonly Address _address;
      private readonly IFile _file;

      public File(View view, IFile file)
      {
         _view = view;
         _file = file;
         // Computed once at construction, so the Address getter and ToString always report this
         // stored view-relative value.
         _address = view.RelativePathOf(file.Address);
      }

      public override string ToString()
      {
         return "File (" + _address + ")";
      }


      bool IFile.IsReadOnly
      {
         get { return _file.IsReadOnly; }
      }

      long? IFile.Size
      {
         get { return _file.Size; }
      }

      void IFile.Delete()
      {
         _file.Delete();
      }

      Stream IFile.OpenRead()
      {
         return _file.OpenRead();
      }

      Stream IFile.OpenWrite(OpenWriteFlags flags)
      {
         return _file.OpenWrite(flags);
      }


      bool IEntry.IsExisting
      {
         get { return _file.IsExisting; }
      }

      Address IEntry.Address
      {
         get { return _address; }
      }

      IDirectory IEntry.Parent
      {
         // Each call builds a new Directory wrapper with the same view, so the parent's address is
         // also translated by that view.
         get { return new Directory(_view, _file.Parent); }
      }

      TResult IEntry.Accept<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
      {
         // Passing this struct boxes it, so the visitor receives it as IFile.
         return visitor.Visit(this, state);
      }

      IDataContractSerializer IDataContractSerializerProvider.DataContractSerializer
      {
         // The struct is its own serializer; returning it as an interface boxes a copy.
         get { return this; }
      }
      void IDataContractSerializer.Serialize<T>(T contract)
      {
         DefaultDataContractSerializer.Serialize(this, contract);
      }
      T IDataContractSerializer.Deserialize<T>()
      {
         return DefaultDataContractSerializer.Deserialize<T>(this);
      }
   }
}
