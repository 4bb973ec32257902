/*
 * Connects saved .NET objects, Windows Forms and machine configuration to the interpreter. A
 * handle-based enumerator is created once and then stepped with GetNext or drained with GetAll,
 * and controls are built from a type name and wrapped in a container object. For installation,
 * each machine.config found under the .NET install folder is loaded, the
 * configuration/section/compilers path is walked or built, compiler entries are added for three
 * extensions, web debugging is optionally switched on, and the file is saved back. Failures mostly
 * come back as null handles, zero results or codes from ReturnException instead of exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.IO;

partial class Module1
{
   static internal void
   dummy() {}

   /// <summary>
   /// Returns the operating-system thread id from GetCurrentThreadId, which is not the managed
   /// thread id.
   /// </summary>
   internal static uint GetNativeThreadId()
   {  return (GetCurrentThreadId());
   }


   /// <summary>
   /// Builds the handle that _EnumeratorGetNext and _EnumeratorGetAll consume. Only IEnumerable
   /// objects get an enumerator; anything else, or an exception from GetEnumerator, returns null.
   /// Each call makes a fresh enumerator, so two handles over one object advance independently.
   /// </summary>
   unsafe
   internal static tagGCHANDLE *
    _EnumeratorCreate(tagGCHANDLE *handle) 
   {  Object ob = GetSavedObject(handle);
      Type t = typeof(IEnumerable);
      tagGCHANDLE *v = null;
      
      try {
           if (t.IsInstanceOfType(ob)) {
                IEnumerable ie = (IEnumerable) ob;
                v = SaveObject(ie.GetEnumerator());
           }
        }
        catch(Exception ){};
      return v;
   }
      
   unsafe
   internal static int
    _EnumeratorGetNext(sTelsalinInterfaces *sdyalog, tagGCHANDLE *handle, LOCALP *lp)
   {  
     int result;
     IEnumerator en;

     try
     {
         en = (IEnumerator)GetSavedObject(handle);
         // The slot at lp is written only when an element exists; the element is converted by
         // ObjectToPock and stored as a 64-bit value.
         if (en.MoveNext())
         {
             *(Int64*)lp = (Int64)ObjectToPock(sdyalog, en.Current);
         }
         result = 0;

     }
     catch (Exception e) { result = ReturnException(sdyalog, e); }
      
      return result;
   }

   /// <summary>
   /// Drains from the enumerator's current position, so elements already taken by
   /// _EnumeratorGetNext are not repeated: five elements after two GetNext calls give an array of
   /// three.
   /// </summary>
   unsafe
   internal static Array
    _EnumeratorGetAll(sTelsalinInterfaces *sdyalog, tagGCHANDLE *handle, int *err)
   {  
      IEnumerator EN = (IEnumerator) GetSavedObject(handle);
      ArrayList AL = new ArrayList(16);
      
      *err = 0;
      try{
      while(EN.MoveNext()) 
      {
         Object o = EN.Current;
         AL.Add(o);
      }
      }
      catch(Exception e){ 
         *err = ReturnException(sdyalog,e);
      }    
   
        
      // After an exception, *err holds ReturnException's code and null comes back, dropping
      // anything already collected; otherwise the array may be empty but is not null.
      return (*err==0)?AL.ToArray():null;
   }

    /// <summary>
    /// Returns the first direct child whose name matches exactly (String.Compare is case-sensitive
    /// here) or appends a new empty element as the last child; deeper descendants are not searched.
    /// </summary>
    static internal XmlNode SelectOrCreateNode(XmlDocument Doc, XmlNode top, string name)
    {   Int32 i;
        XmlNodeList nl = top.ChildNodes;
        for (i = 0; i < nl.Count; i++)
        {
            if (0 == String.Compare(nl.Item(i).Name, name))
                break;
        }
        if (i < nl.Count)
        {
            return nl.Item(i);
        }
        
        XmlNode n = Doc.CreateElement(name);
        top.AppendChild(n);
        return n;
    }

   static internal
    XmlAttribute SelectOrCreateAttribute(XmlNode node, string name)
    {
       return node.Attributes[name];
    }
    
    /// <summary>
    /// Resolves configuration/&lt;name&gt;, creating either level when it is missing.
    /// </summary>
    static internal
    XmlNode GetConfigurationNode(XmlDocument Doc, string name)
    {
        XmlNode n = SelectOrCreateNode(Doc, Doc, "configuration");
        return SelectOrCreateNode(Doc,n,name);
    }

    /// <summary>
    /// system.web keeps its compilers inside a compilation element, giving
    /// configuration/system.web/compilation/compilers; any other root, such as system.codedom,
    /// gives configuration/&lt;root&gt;/compilers.
    /// </summary>
    static internal
    XmlNode GetCompilersNode(XmlDocument Doc, string root)
    {
        XmlNode n = GetConfigurationNode(Doc, root);

        if (0==String.Compare(root, "system.web"))
            n = SelectOrCreateNode(Doc,n,"compilation");

        return SelectOrCreateNode(Doc,n,"compilers" );
    }
    
    /// <summary>
    /// Writes language, extension and type attributes onto compiler, building a new compiler
    /// element when it is null, and appends it as the last child of compilers; always returns 1.
    /// </summary>
    static internal
    Int32
    CreateCompiler(XmlDocument Doc, XmlNode compilers, XmlNode compiler, string extension)
    {
        if(compiler == null)
            compiler = Doc.CreateElement("compiler");

        XmlAttribute languageAttribute = Doc.CreateAttribute("language");
        languageAttribute.Value = "telsalin";
        compiler.Attributes.Append(languageAttribute);

        XmlAttribute extensionAttribute = Doc.CreateAttribute("extension");
        extensionAttribute.Value = extension;
        compiler.Attributes.Append(extensionAttribute);

        XmlAttribute typeAttribute = Doc.CreateAttribute("type");
        typeAttribute.Value = "Telsalin.Compiler.TelsalinCodeProvider,dyalogprovider,Version=11.0.1.0,Culture=neutral,PublicKeyToken=eb5ebc232de94dcf";
        compiler.Attributes.Append(typeAttribute);

        compilers.AppendChild(compiler);
        return 1;
    }

    static internal
    Int32
    AddCompilerIfNonExistent(XmlDocument Doc, string root, string ext)
    {   
        XmlNode compilers = GetCompilersNode(Doc, root);
        XmlNodeList compilersList = compilers.ChildNodes;
        XmlNode myCompiler = null;
        Int32 i;
        XmlAttribute attr1;
        XmlAttribute attr2;

        // Stops at the first compiler child whose language attribute holds the fixed language
        // value and whose extension equals ext.
        for(i = 0;
            i < compilersList.Count && myCompiler == null;
            i = i + 1) 
        {
            if(String.Compare((compilersList.Item(i)).Name,"compiler") == 0)
            {
                attr1 = (compilersList.Item(i)).Attributes["language"];
                attr2 = (compilersList.Item(i)).Attributes["extension"];
                if(String.Compare(attr1.Value,"telsalin") == 0 &&
                   String.Compare(attr2.Value,ext) == 0) 
                {
                    myCompiler = compilersList.Item(i);
                    break;
                }
            }
        }

        CreateCompiler(Doc, compilers, myCompiler, ext);
        return 1;
    }

   static internal
    Int32
    EnableDebugSupport(XmlDocument Doc)
    {   
        // GetCompilersNode always puts system.web compilers under compilation, so the parent taken
        // here is that element; debug is created if absent and set to true in any case.
        XmlNode compilationNode = GetCompilersNode(Doc, "system.web").ParentNode;
        XmlAttribute attr = compilationNode.Attributes["debug"];
        if (attr == null)
        {
            attr = Doc.CreateAttribute("debug");
            compilationNode.Attributes.Append(attr);
        }
        attr.Value = "true";
        return 1;
    }

    static internal
    Int32
    SetSProcessModel(XmlDocument Doc)
    {
        // Sets userName on system.web/processModel, creating the element and the attribute as
        // needed and overwriting any earlier value.
        XmlNode webNode = GetConfigurationNode(Doc, "system.web");
        XmlNode processNode = SelectOrCreateNode(Doc, webNode, "processModel");
        XmlAttribute userAttr = processNode.Attributes["userName"];
        if (userAttr == null)
        {
            userAttr = Doc.CreateAttribute("userName");
            processNode.Attributes.Append(userAttr);
        }
        userAttr.Value = "SYSTEM";
        return 1;
    }

    static internal
    Int32
    AddSupportToConfigFile(string file, Int32 debug)
    {   XmlDocument Doc = new XmlDocument();
        // With XmlResolver null, Load does not fetch external DTDs or entities the file refers to.
        Doc.XmlResolver = null;
        
        // Load and Save exceptions are not caught here; _AddAPLSupport turns them into a 0 result.
        Doc.Load(file);

        // Each of the three extensions is registered under both system.web and system.codedom, six
        // entries per file.
        AddCompilerIfNonExistent(Doc,"system.web",".apl");
        AddCompilerIfNonExistent(Doc,"system.web",".apln");
        AddCompilerIfNonExistent(Doc,"system.web",".dws");
        
        AddCompilerIfNonExistent(Doc,"system.codedom",".apl");
        AddCompilerIfNonExistent(Doc,"system.codedom",".apln");
        AddCompilerIfNonExistent(Doc,"system.codedom",".dws");

// Add debug support
 
        if (debug != 0)
        {
            EnableDebugSupport(Doc);
            SetSProcessModel(Doc);       
        }
        
        // Saves to the same path, replacing the file that was loaded.
        Doc.Save(file);
        return 1;
    }



   /// <summary>
   /// Copies the running runtime's machine configuration path into the caller's buffer cp of len
   /// characters through _wcsistrtowcs and returns that call's result.
   /// </summary>
   unsafe
   static internal int GetNetConfigFile(Char *cp, int len)
   {  return _wcsistrtowcs(System.Runtime.InteropServices.RuntimeEnvironment.SystemConfigurationFile, cp, len);
   }

   /// <summary>
   /// Collects machine.config from each install subfolder whose name begins with v2, only when it
   /// has exactly one config subfolder holding exactly one such file; other runtime folders do not
   /// match the pattern. The array grows by one slot per hit and keeps the order of the folders.
   /// </summary>
   static internal FileInfo[] 
   GetInstalledConfigFiles(int is64bit)
   {  FileInfo[] fileInfoArray = new FileInfo[0];
      FileInfo[] ff;
      Int32 i;
      
      DirectoryInfo winDir = GetNetInstallDir(is64bit);
      DirectoryInfo[] configFolders = winDir.GetDirectories("v2*");
      
      
      for (i = 0; i < configFolders.Length; i++)
      {
          DirectoryInfo[] configFolder = configFolders[i].GetDirectories("config");
          if (configFolder.Length == 1)
          {
              FileInfo[] fList = configFolder[0].GetFiles("machine.config");
              if (fList.Length == 1)
              {
                  ff = new FileInfo[fileInfoArray.Length + 1];
                  fileInfoArray.CopyTo(ff, 0);
                  ff[fileInfoArray.Length] = fList[0];
                  fileInfoArray = ff;
              }
          }
      }
      
    return fileInfoArray;
   }
   
   
   /// <summary>
   /// Edits every found file with debug support on. The first exception stops the loop and returns
   /// 0, leaving files already saved in their changed state; finding no files still returns 1.
   /// </summary>
   static internal Int32
   _AddAPLSupport(int is64bit)
   { FileInfo[] fileInfo;
     Int32 i;
    
     try {
        fileInfo = GetInstalledConfigFiles(is64bit);
        for (i = 0; i < fileInfo.Length; i += 1)
            {
                AddSupportToConfigFile(fileInfo[i].FullName, 1);
            }

        return 1;
        }
     catch (Exception) { return 0;
                       }
   }


    /// <summary>
    /// Installer entry point for the 32-bit install folder (flag 0); AddAPLSupport64 below passes 1
    /// for the 64-bit folder.
    /// </summary>
    unsafe internal static Int32
    AddAPLSupport(void *hInstall)
    {
        return _AddAPLSupport(0);
    }

    unsafe internal static Int32
    AddAPLSupport64(void *hInstall)
    {
        return _AddAPLSupport(1);
    }

    /// <summary>
    /// Bitwise OR, so the result carries every context bit set in either argument.
    /// </summary>
    internal static tagCLSCTX combine_clsctx(tagCLSCTX c1, tagCLSCTX c2)
    {
        return  c1 | c2;
    }

    /// <summary>
    /// Reading Control.Handle creates the window handle if it does not exist yet; any object that
    /// is not a Control gives 0.
    /// </summary>
    internal static long WinFormsGetControlHandle(object o)
    {  Control c = o as Control;

        if (c != null) return c.Handle.ToInt64();
        else
            return 0;
    }

    /// <summary>
    /// With ThrowException, exceptions in Windows Forms event handlers reach the caller instead of
    /// Application.ThreadException; Windows Forms accepts this setting only before the first window
    /// is created.
    /// </summary>
    internal static void WinForms_Init()
    {
        Application.SetUnhandledExceptionMode
            ( UnhandledExceptionMode.ThrowException );

    }
        
    internal static void MBox(string s)
    {
        MessageBox.Show(s);
    }

    /// <summary>
    /// _IsType resolves the type, FindMatch picks a constructor that fits args, CoerceParameters
    /// converts the arguments, and the new object is wrapped in a container. The container's handle
    /// is returned and the raw object's handle goes to *pInner. When the type is missing or
    /// anything throws, the return is null and *pInner stays null, because it is written only after
    /// both handles are saved.
    /// </summary>
    unsafe internal static tagGCHANDLE *
    _NetControlLoad(sTelsalinInterfaces *sdyalog, tagGCHANDLE *ac, Char *name, LOCALP *args, tagGCHANDLE **pInner)
    {
        ConstructorInfo constructor;
        Object outer = null;
        Object result = null;
        tagGCHANDLE *pConstructor = null;

        Type t = _IsType(ac, name);

// There's no obvious way of returning two values... 
//     The first (constructor) is functional (the container)
//     The second (inner) is a courtesy (to the .Tag property).

        *pInner = null;
        
        if (t != null)
        {
            try
            {   Object[] pp = null;
                
                ConstructorInfo[] constructorInfo = t.GetConstructors();
                constructor = (ConstructorInfo)FindMatch(sdyalog,constructorInfo, args, FindFlags.Constructor, null);
                 
                if (constructor != null)
                {
                    pp = CoerceParameters(sdyalog, constructor, args);
                    result = constructor.Invoke(pp);                    
                }

                // result as Control gives null for an object that is not a control, and the
                // container is still built in that case.
                outer = new TelsalinControlContainer(result as Control);
                tagGCHANDLE *gc_result = SaveObject(result);
                pConstructor  = SaveObject(outer);
                *pInner = gc_result;
            } 
            catch (Exception e)
            {
            }            
        }
        return pConstructor;
    }
}
