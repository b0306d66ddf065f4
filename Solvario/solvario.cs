/*
 * Provides base types for observable, validating object trees, plus a timed callback scheduler and
 * float and double text converters. Notifying raises PropertyChanged through Set helpers that
 * validate or clamp a value and notify only on a real change, and WithDirtyFlag turns each
 * notification into a dirty mark. ObjectBase and ObjectList form a tree whose nodes hold their
 * root and parent; links are restored after deserialization or when a list hooks an item, and
 * named changes and list edits mark the root dirty and have it validate. Scheduler keeps a
 * time-sorted plan of callbacks run by one lazily started background thread, with optional keys
 * for cancelling.
 */
namespace Solvario{using global::System;using global::System.Collections.Generic;using global::System.ComponentModel;using global::System.Reflection;using global::System.Runtime.Serialization;using global::System.Text.RegularExpressions;using global::System.Threading;using W=global::System.Windows.Forms;public abstract class Notifying:IComponent,INotifyPropertyChanged{public event PropertyChangedEventHandler PropertyChanged;
/// <summary>
/// The event is copied to a local first, so a handler unsubscribing between the null check and the
/// call cannot cause a null call.
/// </summary>
protected virtual void OnPropertyChanged(string prop){PropertyChangedEventHandler ch=this.PropertyChanged;if (ch!=null) InvokeUtils.SafeInvoke(ch,this,new PropertyChangedEventArgs(prop));}
/// <summary>
/// object.Equals treats equal boxed values and two nulls as unchanged, so nothing is raised and
/// false is returned. The string overload stores null as empty, so re-setting "" with null returns
/// false.
/// </summary>
protected bool Set<T>(string prop,ref T field,T value){if (object.Equals(field,value)) return false;field=value;this.OnPropertyChanged(prop);return true;}protected bool Set<T>(ref T field,T value,[System.Runtime.CompilerServices.CallerMemberName]string prop=null){return this.Set(prop,ref field,value);}protected bool Set(string prop,ref string field,string value){if (value==null) value=string.Empty;if (field!=null && field.Equals(value)) return false;field=value;this.OnPropertyChanged(prop);return true;}
protected bool Set(string prop,ref string field,string value,string regex,bool allowEmpty){return this.Set(prop,ref field,value,new Regex(regex),allowEmpty);}
/// <summary>
/// The equality check comes before validation, so re-assigning the current value returns false
/// untested. Empty text skips the regex and is accepted only with allowEmpty; non-empty text must
/// satisfy IsMatch, which finds a match anywhere unless the pattern is anchored.
/// </summary>
protected bool Set(string prop,ref string field,string value,Regex regex,bool allowEmpty){if (value==null) value=string.Empty;if (field!=null && field.Equals(value)) return false;if (value.Length==0) {if (!allowEmpty) Throw.Arg(prop,Lang.cz?"Prázdný řetězec není dovolen":"Empty string not allowed");}
else if (!regex.IsMatch(value)) Throw.Arg(prop,(Lang.cz?"Vstupní řetězec neodpovídá regulárnímu výrazu ":"Input string does not match regex ")+regex.ToString());
field=value;this.OnPropertyChanged(prop);return true;}
/// <summary>
/// The range overloads share one shape: a value outside min..max is reported via Throw.Range unless
/// silent, and is clamped to the bound. Example: min 0, max 10, silent, value 15 stores 10.
/// </summary>
protected bool Set(string prop,ref int field,int value,int min,int max,bool silent){if (value<min) {if (!silent) Throw.Range(prop);value=min;}if (value>max) {if (!silent) Throw.Range(prop);value=max;}return this.Set(prop,ref field,value);}
protected bool Set(string prop,ref uint field,uint value,uint min,uint max,bool silent){if (value<min) {if (!silent) Throw.Range(prop);value=min;}if (value>max) {if (!silent) Throw.Range(prop);value=max;}return this.Set(prop,ref field,value);}
protected bool Set(string prop,ref short field,short value,short min,short max,bool silent){if (value<min) {if (!silent) Throw.Range(prop);value=min;}if (value>max) {if (!silent) Throw.Range(prop);value=max;}return this.Set(prop,ref field,value);}
protected bool Set(string prop,ref ushort field,ushort value,ushort min,ushort max,bool silent){if (value<min) {if (!silent) Throw.Range(prop);value=min;}if (value>max) {if (!silent) Throw.Range(prop);value=max;}return this.Set(prop,ref field,value);}
protected bool Set(string prop,ref sbyte field,sbyte value,sbyte min,sbyte max,bool silent){if (value<min) {if (!silent) Throw.Range(prop);value=min;}if (value>max) {if (!silent) Throw.Range(prop);value=max;}return this.Set(prop,ref field,value);}
protected bool Set(string prop,ref byte field,byte value,byte min,byte max,bool silent){if (value<min) {if (!silent) Throw.Range(prop);value=min;}if (value>max) {if (!silent) Throw.Range(prop);value=max;}return this.Set(prop,ref field,value);}
/// <summary>
/// A NaN fails both comparisons, so it is neither reported nor clamped and is stored as is.
/// </summary>
protected bool Set(string prop,ref float field,float value,float min,float max,bool silent){if (value<min) {if (!silent) Throw.Range(prop);value=min;}if (value>max) {if (!silent) Throw.Range(prop);value=max;}return this.Set(prop,ref field,value);}
protected bool Set(string prop,ref double field,double value,double min,double max,bool silent){if (value<min) {if (!silent) Throw.Range(prop);value=min;}if (value>max) {if (!silent) Throw.Range(prop);value=max;}return this.Set(prop,ref field,value);}
public event EventHandler Disposed;
/// <summary>
/// Site always reads null and ignores assignments.
/// </summary>
ISite IComponent.Site{get {return null;}set {}}
protected void InvokeDisposed(){EventHandler h=this.Disposed;if (h!=null) h(this,EventArgs.Empty);}
/// <summary>
/// Disposed is raised before Dispose(true) runs; the finalizer path calls only Dispose(false) and
/// raises no event.
/// </summary>
public void Dispose(){EventHandler h=this.Disposed;if (h!=null) h(this,EventArgs.Empty);this.Dispose(true);GC.SuppressFinalize(this);}
~Notifying(){this.Dispose(false);}
protected virtual void Dispose(bool disposing){}
public abstract class WithDirtyFlag:Notifying{[NonSerialized]protected bool dirty;
/// <summary>
/// Setting true raises a null-named notification, which the override below turns into dirty=true;
/// setting false clears the flag silently.
/// </summary>
[XmlNo]
[Browsable(false)][DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
public bool IsDirty
{get {return this.dirty;}set {if (value) this.OnPropertyChanged(null);else this.dirty=false;}}
protected override void OnPropertyChanged(string prop){this.dirty=true;base.OnPropertyChanged(prop);}}}
public class ObjectBase<R>:ObjectBase<R,ObjectBase<R>> where R:IValidationLog,IDirtyFlag,IValidating{}
/// <summary>
/// root and parent are excluded from serialization and restored by OnDeserialization or
/// ObjectList.Hook.
/// </summary>
public class ObjectBase<R,T>:Validating,IDeserializationCallback,ILongNamed,INamed where R:IValidationLog,IDirtyFlag,IValidating where T:ObjectBase<R,T>{[NonSerialized]protected internal R root;[NonSerialized]protected internal T parent;
/// <summary>
/// inGetName is raised around GetLongName so that GetLongName returns the display name instead of
/// reading Name again and recursing.
/// </summary>
string INamed.Name{get {this.inGetName=true;string res=this.GetLongName();this.inGetName=false;return res;}set {throw new NotSupportedException();}}event EventHandler INamed.NameChanged{add {}remove {}}
/// <summary>
/// Prefixes the parent's long name unless the own name already starts with it. Example: parent
/// "Root", own "A" gives "Root.A"; own "Root.A" stays. Without a parent the prefix is empty, and
/// StartsWith("") returns the own name.
/// </summary>
private bool inGetName;public virtual string GetLongName(){if (this.inGetName) return TYPE.GetDisplayName(this);string myName=((INamed)this).Name;string parName=this.parent!=null?this.parent.GetLongName():string.Empty;if (myName.StartsWith(parName)) return myName;return parName+"."+myName;}
/// <summary>
/// First every T field gets this node's root and this as parent; then each IDeserializationCallback
/// field, with ObjectList fields re-parented first, gets its callback to carry the links further
/// down, since lists read parent.root.
/// </summary>
public virtual void OnDeserialization(object sender){foreach (FieldInfo f in TYPE.SerializedFields<T>(this.GetType())){T child=f.GetValue(this) as T;if (child!=null) {child.root=this.root;child.parent=(T)this;}}foreach (FieldInfo f in TYPE.SerializedFields<IDeserializationCallback>(this.GetType())){IDeserializationCallback child=f.GetValue(this) as IDeserializationCallback;ObjectList<T,R> lst=child as ObjectList<T,R>;if (lst!=null) lst.parent=(T)this;if (child!=null) child.OnDeserialization(sender);}}
/// <summary>
/// Nothing is checked on the node itself; the root validates each IValidating child field, so root
/// must be set.
/// </summary>
public override void Validate(IValidationLog log){foreach (FieldInfo f in TYPE.SerializedFields<IValidating>(this.GetType())){IValidating child=f.GetValue(this) as IValidating;if (child!=null) this.root.Validate(child);}}
/// <summary>
/// Only named changes on a node attached to a root mark the root dirty and have it validate this
/// node.
/// </summary>
protected override void OnPropertyChanged(string prop){base.OnPropertyChanged(prop);if (prop!=null && this.root!=null) {this.root.IsDirty=true;this.root.Validate(this);}}}
public class ObjectList<T,R>:MorphList<T>,IDeserializationCallback,IValidating where T:ObjectBase<R,T> where R:IValidationLog,IDirtyFlag,IValidating{[NonSerialized]protected internal T parent;
/// <summary>
/// Linear search by INamed.Name; the first match wins, null when none.
/// </summary>
public ObjectList(T parent){this.parent=parent;this.DisposeRemoved=true;}public virtual T this[string name] {get {foreach (T item in this) if (((INamed)item).Name==name) return item;return null;}}
/// <summary>
/// With a root, the item's OnDeserialization spreads the links to its descendants, the item is
/// validated into the root's log and the root is marked dirty; without one it is only linked.
/// </summary>
protected override void Hook(T item){R rt=this.parent.root;item.root=rt;item.parent=this.parent;base.Hook(item);if (rt!=null) {item.OnDeserialization(rt);item.Validate((IValidationLog)rt);rt.IsDirty=true;}}
/// <summary>
/// Only moves with both indices set count here; additions go through Hook and removals through
/// RemoveItem.
/// </summary>
protected override void OnListChanged(ListChangedEventArgs e){if (this.parent!=null && this.parent.root!=null && e.ListChangedType==ListChangedType.ItemMoved && e.NewIndex>=0 && e.OldIndex>=0) this.parent.root.IsDirty=true;base.OnListChanged(e);}
/// <summary>
/// Assumes parent is non-null. If a root exists, after a removal the whole root is re-validated.
/// </summary>
protected override void RemoveItem(int index){base.RemoveItem(index);if (this.parent.root!=null) {this.parent.root.Validate((IValidating)this.parent.root);this.parent.root.IsDirty=true;}}
/// <summary>
/// All items are linked before any callback runs, so siblings already point to the right root and
/// parent.
/// </summary>
public virtual void OnDeserialization(object sender){foreach (T child in this) {child.root=this.parent.root;child.parent=this.parent;}foreach (T child in this) child.OnDeserialization(sender);}
public virtual void Validate(IValidationLog log){foreach (T child in this) this.parent.root.Validate(child);}}
public class ObjEdAttribute:Attribute{private ObjEdKind kind;
private string listDesc;private int listWidth;private int gridWidth;private bool noClose;private bool flowBreak;
public ObjEdAttribute(){}
public ObjEdAttribute(ObjEdKind kind){this.kind=kind;}
public ObjEdAttribute(string listDesc){this.listDesc=listDesc;}
public ObjEdAttribute(ObjEdKind kind,string listDesc){this.kind=kind;this.listDesc=listDesc;}
public ObjEdKind Kind {get {return this.kind;}set {this.kind=value;}}
public string ListDesc {get {return this.listDesc;}set {this.listDesc=value;}}
/// <summary>
/// A width of zero or less counts as unset and reads as 400 for the grid or 150 for the list;
/// IsGridWidthSet and IsListWidthSet tell the two apart.
/// </summary>
public int GridWidth {get {return this.gridWidth>0?this.gridWidth:400;}set {this.gridWidth=value;}}
public int ListWidth {get {return this.listWidth>0?this.listWidth:150;}set {this.listWidth=value;}}
public bool IsGridWidthSet {get {return this.gridWidth>0;}}
public bool IsListWidthSet {get {return this.listWidth>0;}}
/// <summary>
/// Always true; assignments are ignored.
/// </summary>
public bool AutoExpand {get {return true;}set {}}
public bool NoClose {get {return this.noClose;}set {this.noClose=value;}}
public bool FlowBreak {get {return this.flowBreak;}set {this.flowBreak=value;}}}
public class Scheduler:Disposable{
public delegate void Signal(object sender,object args);
private static Scheduler it;
private readonly Plan plan;
/// <summary>
/// Nodes due at one time form a ring through planNext/planPrev whose head sits in the plan; nodes
/// sharing an args key form a second ring through argsNext/argsPrev.
/// </summary>
private class Node{internal DateTime time;
internal Signal handler;
internal object args;
internal Node planNext;
internal Node planPrev;
internal Node argsNext;
internal Node argsPrev;public override string ToString(){return STR.Invariant(this.args!=null?"{0:HH:mm:ss}, {1}":"{0:HH:mm:ss}",this.time,this.args);}
/// <summary>
/// Only a head carries its time; the others hold DateTime.MinValue.
/// </summary>
internal bool IsPlanHead {get {return this.time!=DateTime.MinValue;}}
internal bool IsAloneInPlan {get {return this.planNext==this;}}
/// <summary>
/// A new time makes the node a one-element ring stored under utc; otherwise it joins before the
/// head, at the tail, keeping insertion order.
/// </summary>
internal void Schedule(Plan plan,DateTime utc){Node head;
if (!plan.TryGetValue(utc,out head)) {this.time=utc;this.planNext=this;this.planPrev=this;plan[utc]=this;}else {Node prev=head.planPrev;
this.time=DateTime.MinValue;this.planNext=head;this.planPrev=prev;prev.planNext=this;head.planPrev=this;}}
internal void Register(Dictionary<object,Node> args){Node head;
if (!args.TryGetValue(this.args,out head)) {this.argsNext=this;this.argsPrev=this;args[this.args]=this;}else {Node prev=head.argsPrev;
this.argsNext=head;this.argsPrev=prev;prev.argsNext=this;head.argsPrev=this;}}
/// <summary>
/// A lone head drops its key and moves t to MaxValue when the plan empties, or to the new first key
/// when it was the earliest. A head with followers hands its time and slot to planNext; a non-head
/// is just unlinked.
/// </summary>
internal void RemoveFrom(Plan plan){if (this.IsPlanHead) {if (this.IsAloneInPlan) {plan.Remove(this.time);if (plan.Count==0) {plan.t=DateTime.MaxValue;return;}if (this.time==plan.t) {plan.t=plan.FirstPair.Key;return;}
}else {Node nxt=this.planNext;Node prev=this.planPrev;nxt.time=this.time;nxt.planPrev=prev;prev.planNext=nxt;plan[this.time]=nxt;}}else {this.planPrev.planNext=this.planNext;this.planNext.planPrev=this.planPrev;}}
/// <summary>
/// A lone head removes the key; a head with followers is replaced by argsNext.
/// </summary>
internal void RemoveFrom(Dictionary<object,Node> args){if (this.args==null) return;Node head=args[this.args];if (head==this) {if (this.argsNext==this) args.Remove(this.args);else {head=this.argsNext;Node prev=this.argsPrev;head.argsPrev=prev;prev.argsNext=head;args[this.args]=head;}}else {this.argsPrev.argsNext=this.argsNext;this.argsNext.argsPrev=this.argsPrev;}}}
/// <summary>
/// Maps times to ring heads in ascending order. t caches the earliest due time, MaxValue meaning
/// empty and MinValue meaning stop, and is guarded by locking the plan. The weak sender keeps the
/// plan from holding the Scheduler alive.
/// </summary>
private class Plan:SortedDictionary<DateTime,Node>{private readonly WeakReference sender;
internal Thread runThread;
internal DateTime t=DateTime.MaxValue;
internal readonly AutoResetEvent wait=new AutoResetEvent(false);
internal readonly Dictionary<object,Node> args=new Dictionary<object,Node>();
internal Plan(object sender){this.sender=new WeakReference(sender);W.Application.ApplicationExit+=new EventHandler(this.exit);}private void exit(object sender,EventArgs e){this.Dispose();}
/// <summary>
/// t=MinValue plus the signal makes run leave its loop.
/// </summary>
internal void Dispose(){lock (this) {this.t=DateTime.MinValue;this.wait.Set();}GC.SuppressFinalize(this);W.Application.ApplicationExit-=new EventHandler(this.exit);}
/// <summary>
/// The earliest entry, or a default pair when empty.
/// </summary>
internal KeyValuePair<DateTime,Node> FirstPair {get {using (var e=this.GetEnumerator()) {while (e.MoveNext()) {return e.Current;}}return default(KeyValuePair<DateTime,Node>);}}
/// <summary>
/// A collected Scheduler skips the callback; handler exceptions are swallowed so the worker keeps
/// running.
/// </summary>
private void exec(Node p){object sender=this.sender.Target;if (sender==null) return;try{InvokeUtils.SafeInvoke(p.handler,sender,p.args);}catch{}}
internal void run(){int msec=-1;
KeyValuePair<DateTime,Node> pair;List<Node> list=new List<Node>();
// The wait lasts msec, -1 meaning no timeout. Under the lock a future t sets the remaining wait; a
// due t takes the first entry, advances t, removes it and gathers its ring, with msec 0 so the
// next pass checks at once. Callbacks run outside the lock.
for (;;) {this.wait.WaitOne(msec,false);lock (this) {if (this.t==DateTime.MinValue) break;if (this.t==DateTime.MaxValue) {msec=-1;continue;}msec=(int)(this.t-DateTime.UtcNow).TotalMilliseconds;if (msec>0) continue;msec=0;using (var e=this.GetEnumerator()) {if (!e.MoveNext()) continue;pair=e.Current;if (e.MoveNext()) this.t=e.Current.Key;else this.t=DateTime.MaxValue;}this.Remove(pair.Key);Node n=pair.Value;do {list.Add(n);n=n.planNext;}while (n!=pair.Value);n.RemoveFrom(this.args);}foreach (Node n in list) this.exec(n);list.Clear();}}}
/// <summary>
/// If two threads race, CompareExchange keeps the first stored instance.
/// </summary>
public static Scheduler It {get {if (it==null) Interlocked.CompareExchange(ref it,new Scheduler(),null);return it;}}
public Scheduler(){this.plan=new Plan(this);}
protected override void Dispose(bool disposing){if (it==this) Interlocked.CompareExchange(ref it,null,this);if (disposing) this.plan.Dispose();}
public void Schedule(DateTime utc,Signal handler,object args){lock (this.plan) {Node p=new Node();p.handler=handler;p.args=args;p.Schedule(this.plan,utc);if (args!=null) p.Register(this.plan.args);
// Only a time earlier than t must wake the worker. Example: t 10:00:05 and utc 10:00:02 make t
// 10:00:02 and the worker recomputes its wait. The first such call starts the thread.
if (utc<this.plan.t) {this.plan.t=utc;this.plan.wait.Set();if (this.plan.runThread==null) {this.plan.runThread=new Thread(new ThreadStart(this.plan.run));this.plan.runThread.Name="Sheduler";this.plan.runThread.Start();}}}}
/// <summary>
/// Walks the key's ring from head to argsPrev, its tail, removing each node from the plan; false
/// for null or unknown keys.
/// </summary>
public bool Remove(object args){if (args==null) return false;lock (this.plan) {Node p;if (!this.plan.args.TryGetValue(args,out p)) return false;this.plan.args.Remove(args);Node e=p.argsPrev;for (;;) {p.RemoveFrom(this.plan);
if (p==e) break;p=p.argsNext;}return true;}}
public void Schedule(DateTime utc,Signal handler){this.Schedule(utc,handler,null);}
public void Schedule(double seconds,Signal handler){this.Schedule(DateTime.UtcNow.AddSeconds(seconds),handler,null);}
public void Schedule(double seconds,Signal handler,object args){this.Schedule(DateTime.UtcNow.AddSeconds(seconds),handler,args);}
/// <summary>
/// Replaces all pending callbacks for args with one; the result tells whether any were replaced.
/// </summary>
public bool Reschedule(double seconds,Signal handler,object args){bool r=this.Remove(args);this.Schedule(DateTime.UtcNow.AddSeconds(seconds),handler,args);return r;}
public bool Reschedule(DateTime utc,Signal handler,object args){bool r=this.Remove(args);this.Schedule(utc,handler,args);return r;}}
public struct Pair<X,Y>
{public X a;
public Y b;
public X A {get {return this.a;}}
public Y B {get {return this.b;}}
public Pair(X a,Y b){this.a=a;this.b=b;}
public override string ToString(){return STR.Invariant("<{0}; {1}>",this.a,this.b);}}
public struct Triplet<X,Y,Z>
{public X a;
public Y b;
public Z c;
public Triplet(X a,Y b,Z c){this.a=a;this.b=b;this.c=c;}}
/// <summary>
/// NaN is written "-", infinities "+inf"/"-inf", other values with G6 and the given culture or
/// Lang.Info; 3.14159265 gives "3.14159".
/// </summary>
public class FltConverter:SingleConverter{public static string Convert(float f){return Convert(f,null);}
public static string Convert(float f,System.Globalization.CultureInfo info){if (float.IsNaN(f)) return "-";if (float.IsInfinity(f)) return f>0?"+inf":"-inf";return f.ToString("G6",info??Lang.Info);}
public static bool Convert(string s,out float f){return Convert(s,out f,null);}
/// <summary>
/// After trimming, empty text, "-", "nan" and "-nan" give NaN, and a case-insensitive "inf"/"+inf"
/// or "-inf" prefix gives an infinity. A '/' after the first character splits a fraction, "3/4"
/// giving 0.75; if either side fails, f is NaN and false returns.
/// </summary>
public static bool Convert(string s,out float f,System.Globalization.CultureInfo info){s=s.Trim();if (s.Length==0 || s=="-" || STR.EqualsOIC(s,"nan") || STR.EqualsOIC(s,"-nan")) {f=float.NaN;return true;}if (STR.StartsWithOIC(s,"inf") || STR.StartsWithOIC(s,"+inf")) {f=float.PositiveInfinity;return true;}if (STR.StartsWithOIC(s,"-inf")) {f=float.NegativeInfinity;return true;}int i=s.IndexOf('/');if (i>0) {float x;float y;if (!Lang.pfloat(s.Substring(0,i),info,out x)) {f=float.NaN;return false;}
if (!Lang.pfloat(s.Substring(i+1),info,out y)) {f=float.NaN;return false;}f=x/y;return true;}return Lang.pfloat(s,info,out f);}
/// <summary>
/// Unparsable text and non-string values go to the base converter.
/// </summary>
public override object ConvertFrom(ITypeDescriptorContext context,System.Globalization.CultureInfo culture,object value){if (culture==null) culture=Lang.Info;string s=value as string;if (s!=null) {float f;if (Convert(s,out f,culture)) return f;}return base.ConvertFrom(context,culture,value);}
public override object ConvertTo(ITypeDescriptorContext context,System.Globalization.CultureInfo culture,object value,Type destinationType){if (destinationType==typeof(string) && value!=null) {float f=(float)value;if (float.IsNaN(f)) return "-";if (float.IsInfinity(f)) return f>0?"+inf":"-inf";return f.ToString("G6",culture??Lang.Info);}return base.ConvertTo(context,culture,value,destinationType);}}
/// <summary>
/// Same rules as FltConverter, applied to double, still six significant digits on output.
/// </summary>
public class DblConverter:DoubleConverter{public static string Convert(double f){return Convert(f,null);}
public static string Convert(double f,System.Globalization.CultureInfo info){if (double.IsNaN(f)) return "-";if (double.IsInfinity(f)) return f>0?"+inf":"-inf";return f.ToString("G6",info??Lang.Info);}
public static bool Convert(string s,out double f){return Convert(s,out f,null);}
public static bool Convert(string s,out double f,System.Globalization.CultureInfo info){s=s.Trim();if (s.Length==0 || s=="-" || STR.EqualsOIC(s,"nan") || STR.EqualsOIC(s,"-nan")) {f=double.NaN;return true;}if (STR.StartsWithOIC(s,"inf") || STR.StartsWithOIC(s,"+inf")) {f=double.PositiveInfinity;return true;}if (STR.StartsWithOIC(s,"-inf")) {f=double.NegativeInfinity;return true;}int i=s.IndexOf('/');if (i>0) {double x;double y;if (!Lang.pdouble(s.Substring(0,i),info,out x)) {f=double.NaN;return false;}
if (!Lang.pdouble(s.Substring(i+1),info,out y)) {f=double.NaN;return false;}f=x/y;return true;}return Lang.pdouble(s,info,out f);}
public override object ConvertFrom(ITypeDescriptorContext context,System.Globalization.CultureInfo culture,object value){if (culture==null) culture=Lang.Info;string s=value as string;if (s!=null) {double f;if (Convert(s,out f,culture)) return f;}return base.ConvertFrom(context,culture,value);}
public override object ConvertTo(ITypeDescriptorContext context,System.Globalization.CultureInfo culture,object value,Type destinationType){if (destinationType==typeof(string) && value!=null) {double f=(double)value;if (double.IsNaN(f)) return "-";if (double.IsInfinity(f)) return f>0?"+inf":"-inf";return f.ToString("G6",culture??Lang.Info);}return base.ConvertTo(context,culture,value,destinationType);}}}
