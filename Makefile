SITE = src/FilesExplorer
BIN = $(SITE)/bin
PORT ?= 8080
REFS = -r:System.Web -r:System.Data -r:System.Drawing -r:System.Configuration -r:Mono.Data.Sqlite

all: $(BIN)/RalroZo.FilesWebPages.dll $(SITE)/database/FilesNet.db

$(BIN)/RalroZo.FilesWebPages.dll: $(shell find src stubs/OleDb -name '*.cs')
	mkdir -p $(BIN)
	mcs -target:library -nowarn:436 -out:$@ $(REFS) $^

# made once from FilesNet.sql; an existing database is never overwritten
$(SITE)/database/FilesNet.db:
	sqlite3 $@ < $(SITE)/database/FilesNet.sql

run: all
	./serve.sh $(SITE) $(PORT)

test: all
	dotnet test tests

clean:
	rm -rf $(BIN)

.PHONY: all run test clean
