using System;
using System.Collections;

namespace Agilent.SS.Framework.Visa
{
    // Designed to be derived from by all types of resources

    /// <summary>
    /// Visa library and instrument Resources
    /// </summary>
    public abstract class Resource
    {
        private Address _Address;

        /// <summary>
        /// Create a new Resource
        /// </summary>
        /// <param name="address">Address of an instrument</param>
        public Resource(Address address)
        {
            // The address is fixed at construction. There is no setter, so Name and any lock built
            // from the address stay consistent for the object's lifetime.
            _Address = address;
        }

        /// <summary>
        /// The address for identifying an instrument
        /// </summary>
        public Address Address
        {
            // Read-only. Derived types depend on this value not changing after construction.
            get { return _Address; }
        }

        /// <summary>
        /// A recognizable display name for the resource
        /// </summary>
        public virtual string Name
        {
            // No need to make writable as it is a read-only virtual property
            get { return _Address.ToString(); }
        }

        /// <summary>
        /// A generic method for trying to acquire a bunch of resources
        /// </summary>
        /// <param name="resources">ResourceList of the resources to be acquired</param>
        /// <param name="timeout">how long to wait for the resources to become available</param>
        /// <returns>true if all resources were acquired, false if the attempt to acquire all of them failed</returns>
        public static bool Acquire(ResourceList resources, TimeSpan timeout)
        {
            // This list records only the resources actually obtained, so a failure can undo
            // exactly those and nothing else.
            ArrayList AcquiredResources = new ArrayList();
            // Resources are taken in list order. Callers that lock overlapping sets from several
            // threads should present them in a consistent order, because each wait here may block
            // for up to the full timeout.
            foreach (Resource resource in resources)
            {
                // The timeout applies to each resource separately, not to the whole call. With
                // three resources and a one second timeout, the call can take about three seconds
                // before it fails.
                if (resource.Acquire(timeout))
                {
                    AcquiredResources.Add(resource);
                }
                else
                {
                    // On failure everything already acquired is released, so the call is all or
                    // nothing. The resource that failed is not released, since it was never
                    // obtained.
                    foreach (Resource r in AcquiredResources)
                    {
                        // Rollback releases in acquisition order, not reverse order. A Release
                        // that throws here stops the rollback and leaves the remaining resources
                        // held.
                        r.Release();
                    }

                    // A false result guarantees that none of the listed resources are still held
                    // by this call.
                    return false;
                }
            }

            // Success, we got all of them
            return true;
        }

        /// <summary>
        /// A generic method for releasing a bunch of resources
        /// </summary>
        /// <param name="resources">ResourceList of the resources to be released</param>
        public static void Release(ResourceList resources)
        {
            // Every listed resource is released whether or not this caller acquired it. The list
            // should match one that a successful Acquire returned.
            foreach (Resource resource in resources)
            {
                // An exception from one Release stops the loop, and the later resources stay
                // locked.
                resource.Release();
            }
        }

        /// <summary>
        /// When acquired, will rename this resource.  Probably should not be directly called 
        /// as a refresh() will not be done.
        /// </summary>
        /// <param name="newName">The new name for the resource</param>
        public virtual void Rename(string newName)
        {
        }

        /// <summary>
        /// Try to acquire exclusive access to the resource; may or may not block
        /// </summary>
        /// <param name="timeout">How long to wait for a blocking acquisition</param>
        /// <returns>true if the resource is acquired, false if not</returns>
        public abstract bool Acquire(TimeSpan timeout);

        /// <summary>
        /// Release exclusive access to the resource
        /// </summary>
        public abstract void Release();
    }

    /// <summary>
    /// Visa library and instrument resources that are Atomic - controllable on a PC via various richness
    /// of mechanisms.  These are the resources that end up being locked.
    /// 
    /// These are the lowest common denominator of resources, and when locking mutliple resources together
    /// we are just walking a list of atoms, independent of their type.
    /// </summary>
    public class AtomicResource : Resource
    {
        // This lock exists to prevent two .Net threads/processes from trying to control the same instrument
        private ResourceLock _Lock;

        /// <summary>
        /// The lock is created once per instance from the address text, so locking identity follows
        /// Address.ToString() rather than the Address object.
        /// </summary>
        protected AtomicResource(Address address) : base(address)
        {
            // Two resources whose addresses produce the same string are built on the same lock
            // name.
            _Lock = new ResourceLock(address.ToString());
        }

        /// <summary>
        /// The bool result comes straight from the lock. False means the timeout elapsed without
        /// exclusive access being granted.
        /// </summary>
        public override bool Acquire(TimeSpan timeout)
        {
            return _Lock.Acquire(timeout);
        }

        /// <summary>
        /// This should be called only after a successful Acquire. Pairing is not tracked here.
        /// </summary>
        public override void Release()
        {
            _Lock.Release();
        }
    }
}
