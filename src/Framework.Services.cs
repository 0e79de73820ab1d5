/*
 * Provides two services: an event raised about once a second by an endless coroutine, and a small
 * injector. Instances are registered under the static type passed to Bind, and Inject fills every
 * public [Inject] property of a target from those registrations, then calls the target's public
 * [PostConstruct] methods. The bindings are static and shared by the whole process, so a type must
 * be bound before any Inject that needs it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JellyTools.Extensions;
using UnityEngine;

namespace PirateKings.Framework.Services {
    public interface ICoroutineService {
        Coroutine StartCoroutine(IEnumerator routine);
        event Action EachSecond;
    }

    public class CoroutineService : MonoBehaviour, ICoroutineService {
        public event Action EachSecond;

        void Start() {
            StartCoroutine(CountSeconds());
        }

        private IEnumerator CountSeconds() {
            while (true) {
                yield return new WaitForSeconds(1);
                // Each pass waits one second of engine time; SafeInvoke skips the call when no one
                // is subscribed.
                EachSecond.SafeInvoke();
            }
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InjectAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class PostConstructAttribute : Attribute { }

    public static class Injector {
        private static readonly Dictionary<Type, object> _bindings = new Dictionary<Type, object>();

        /// <summary>
        /// The key is the compile-time T, not the runtime type, so GameManager's Bind of the
        /// locator's coroutine service registers it under ICoroutineService. Binding the same T
        /// again replaces the earlier instance.
        /// </summary>
        public static void Bind<T>(T instance) => _bindings[typeof(T)] = instance;

        public static void Inject(object target) {
            foreach (var property in target.GetType().GetProperties().Where(property => property.IsDefined(typeof(InjectAttribute))))
                property.SetValue(target, _bindings[property.PropertyType]);
            // Post-construct methods run only after all properties are set, and in metadata-token
            // order, so their order is the same from run to run.
            foreach (var method in target.GetType().GetMethods().Where(method => method.IsDefined(typeof(PostConstructAttribute))).OrderBy(method => method.MetadataToken))
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
