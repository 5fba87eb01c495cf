using System;
using Xunit;

public unsafe class CellMapperTests
{
    [Fact]
    public void AssociationFollowsTheCellUntilRemoved()
    {
        CafcCell* cell = Module1.NewCell(0);
        object first = new object(), second = new object();

        CellMapper.AddAssociation(cell, first);
        CellMapper.AddAssociation(cell, second);
        Assert.Same(second, CellMapper.GetAssociatedObject(cell));

        CellMapper.RemoveAssociation(cell);
        Assert.Null(CellMapper.GetAssociatedObject(cell));
    }

    [Fact]
    public void NullKeyOrObjectIsRefused()
    {
        Assert.Throws<ArgumentNullException>(() => CellMapper.AddAssociation(null, new object()));
        Assert.Throws<ArgumentNullException>(() => CellMapper.AddAssociation(Module1.NewCell(0), null));
        Assert.Throws<ArgumentNullException>(() => CellMapper.GetAssociatedObject(null));
    }
}
