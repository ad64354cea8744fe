using System;
using System.Collections.Generic;
using CyberpunkScoutTendrils.Runtime;
using Xunit;

namespace CyberpunkScoutTendrils.Tests;

public sealed class ReflectionAccessTests
{
    private class Base { private int Hidden { get; set; } = 7; }
    private sealed class Derived : Base
    {
        public int ReadOnly => 1;
        public int Throws => throw new InvalidOperationException();
        public object m_activeAntennas = 5;
    }
    private sealed class Scout { public List<object?> m_activeAntennas = [null, "tendril"]; }

    [Fact]
    public void Members_are_found_on_base_types_and_failed_reads_and_writes_give_null_or_false()
    {
        var target = new Derived();
        var hidden = ReflectionAccess.FindMember(typeof(Derived), "Hidden");
        Assert.Equal(7, ReflectionAccess.GetValue(hidden, target));
        Assert.False(ReflectionAccess.TrySetValue(hidden!, target, "not an int"));
        Assert.Null(ReflectionAccess.FindMember(typeof(Derived), "Missing"));
        Assert.Null(ReflectionAccess.GetMemberType(null));
        Assert.Null(ReflectionAccess.GetValue(null, target));
        Assert.Null(ReflectionAccess.GetValue(ReflectionAccess.FindMember(typeof(Derived), "Throws"), target));
        Assert.False(ReflectionAccess.TrySetValue(ReflectionAccess.FindMember(typeof(Derived), "ReadOnly")!, target, 2));
        Assert.Null(ReflectionAccess.FindLoadedType("No.Such.Type"));
    }

    [Fact]
    public void Identity_is_stable_for_an_object_and_distinct_between_objects()
    {
        var (first, second) = (new object(), new object());
        Assert.Equal(ReflectionAccess.Identity(first), ReflectionAccess.Identity(first));
        Assert.NotEqual(ReflectionAccess.Identity(first), ReflectionAccess.Identity(second));
    }

    [Fact]
    public void Tendrils_and_renderers_are_empty_when_the_game_members_are_missing()
    {
        Assert.Equal(["tendril"], ReflectionAccess.ReadActiveTendrils(new Scout()));
        Assert.Empty(ReflectionAccess.ReadActiveTendrils(new Derived()));
        Assert.Empty(ReflectionAccess.ReadActiveTendrils(new object()));
        Assert.Empty(ReflectionAccess.FindRenderers(new object()));
    }
}
